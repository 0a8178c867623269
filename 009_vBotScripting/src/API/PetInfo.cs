using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;
using vBot.Core.Network;

namespace vBot.Scripting.API
{
    /// <summary>
    /// Read-only snapshot of a COS (pet/vehicle/ability).
    /// </summary>
    public class PetInfo
    {
        /// <summary>
        /// Subclasses keep their own typed reference to the same object; this field serves the
        /// members every COS kind shares.
        /// </summary>
        protected readonly Cos _cos;

        /// <summary>
        /// Nothing is copied here. Every property reads the wrapped object on each access, so
        /// values track its current state, not the moment of construction.
        /// </summary>
        internal PetInfo(Cos cos)
        {
            _cos = cos;
        }

        // ---------------------------------------------------------------
        // Common
        // ---------------------------------------------------------------

        /// <summary>Unique ID.</summary>
        public uint Id => _cos.UniqueId;

        /// <summary>Display name.</summary>
        public string Name => _cos.Record?.GetRealName(false) ?? string.Empty;

        /// <summary>Level.</summary>
        public byte Level => _cos.Level;

        /// <summary>Current health points.</summary>
        public int HP => _cos.Health;

        /// <summary>Maximum health points.</summary>
        public int MaxHP => _cos.MaximumHealth;

        /// <summary>Current spirit/energy (growth pet only — always 0 for fellow).</summary>
        public int SP => _cos.Spirit;

        /// <summary>Whether this COS is despawned (not currently active).</summary>
        public bool IsDespawned => _cos.IsDespawned;

        // ---------------------------------------------------------------
        // Methods
        // ---------------------------------------------------------------

        /// <summary>Despawns this COS.</summary>
        public void Despawn()
        {
            _cos.Despawn();
        }
    }

    /// <summary>
    /// A growth (attack) pet snapshot.
    /// </summary>
    public class GrowthPetInfo : PetInfo
    {
        private readonly Growth _growth;

        /// <summary>
        /// The base receives the same object, so Id, HP and Despawn act on this growth pet.
        /// </summary>
        internal GrowthPetInfo(Growth growth) : base(growth)
        {
            _growth = growth;
        }

        /// <summary>Current hunger points.</summary>
        public int HungerPoints => _growth.CurrentHungerPoints;

        /// <summary>Maximum hunger points.</summary>
        public int MaxHungerPoints => _growth.MaxHungerPoints;

        /// <summary>Hunger percent (0–100).</summary>
        public int HungerPercent => MaxHungerPoints > 0 ? HungerPoints * 100 / MaxHungerPoints : 0;

        /// <summary>Whether this is an offensive (attack) growth pet.</summary>
        public bool IsOffensive => _growth.IsOffensive;

        /// <summary>Feed the pet using its hunger potion.</summary>
        public void Feed()
        {
            _growth.UseHungerPotion();
        }
    }

    /// <summary>
    /// A fellow (combat assistant) snapshot.
    /// </summary>
    public class FellowPetInfo : PetInfo
    {
        private readonly Fellow _fellow;

        internal FellowPetInfo(Fellow fellow) : base(fellow)
        {
            _fellow = fellow;
        }

        /// <summary>Strength stat.</summary>
        public int Strength => _fellow.Strength;

        /// <summary>Intelligence stat.</summary>
        public int Intelligence => _fellow.Intelligence;

        /// <summary>Physical attack min.</summary>
        public uint PhysicalAttackMin => _fellow.PhysicalAttackMin;

        /// <summary>Physical attack max.</summary>
        public uint PhysicalAttackMax => _fellow.PhysicalAttackMax;

        /// <summary>Magical attack min.</summary>
        public uint MagicalAttackMin => _fellow.MagicalAttackMin;

        /// <summary>Magical attack max.</summary>
        public uint MagicalAttackMax => _fellow.MagicalAttackMax;

        /// <summary>Physical defense.</summary>
        public int PhysicalDefense => _fellow.PhysicalDefence;

        /// <summary>Magical defense.</summary>
        public int MagicalDefense => _fellow.MagicalDefence;

        /// <summary>Satiety (hunger) points.</summary>
        public int Satiety => _fellow.Satiety;

        /// <summary>Whether counter-attack is enabled.</summary>
        public bool IsCounterAttackOn => _fellow.IsCounterAttackOn;

        /// <summary>Feed the fellow using its satiety potion.</summary>
        public void Feed()
        {
            _fellow.UseSatietyPotion();
        }
    }

    /// <summary>
    /// A pack (inventory-bearing) pet snapshot.
    /// </summary>
    public class AbilityPetInfo : PetInfo
    {
        private readonly Ability _ability;

        internal AbilityPetInfo(Ability ability) : base(ability)
        {
            _ability = ability;
        }

        /// <summary>Total inventory capacity.</summary>
        public int Capacity => _ability.Inventory?.Capacity ?? 0;

        /// <summary>Free inventory slots.</summary>
        public int FreeSlots => _ability.Inventory?.FreeSlots ?? 0;

        /// <summary>Whether the inventory is full.</summary>
        public bool IsFull => _ability.Inventory?.Full ?? false;

        /// <summary>Number of items in the inventory.</summary>
        public int ItemCount => _ability.Inventory?.Count ?? 0;

        /// <summary>Get all items in the COS inventory.</summary>
        public List<ItemInfo> GetAllItems()
        {
            var inv = _ability.Inventory;
            // A fresh list is returned every time, empty when there is no inventory. Changing it
            // leaves the inventory untouched.
            if (inv == null) return new List<ItemInfo>();
            return inv.Select(i => new ItemInfo(i)).ToList();
        }

        /// <summary>Get item at a specific slot index.</summary>
        public ItemInfo GetItemAt(int slot)
        {
            // The slot is narrowed to a byte before lookup, so callers pass 0–255. An empty slot
            // and a missing inventory both return null.
            var item = _ability.Inventory?.GetItemAt((byte)slot);
            return item == null ? null : new ItemInfo(item);
        }

        /// <summary>Find items by name (case-insensitive contains).</summary>
        public List<ItemInfo> FindItemsByName(string name)
        {
            var inv = _ability.Inventory;
            if (inv == null) return new List<ItemInfo>();

            // Items without a Record or a name are skipped, because the null-conditional chain
            // yields null, which is not == true. name must not be null, since string.Contains
            // throws on a null value.
            return inv.Where(i =>
                i.Record?.GetRealName(false)?.Contains(name, StringComparison.OrdinalIgnoreCase) == true)
                .Select(i => new ItemInfo(i))
                .ToList();
        }

        /// <summary>Find the first item by name.</summary>
        public ItemInfo FindItem(string name)
        {
            return FindItemsByName(name).FirstOrDefault();
        }

        /// <summary>Count items by name.</summary>
        public int CountItems(string name)
        {
            var inv = _ability.Inventory;
            if (inv == null) return 0;
            // Amount is summed over every matching stack. Two stacks of 50 give 100, where
            // FindItemsByName would return 2 entries.
            return inv.Where(i => i.Record?.GetRealName(false)?.Contains(name, StringComparison.OrdinalIgnoreCase) == true)
                      .Sum(i => i.Amount);
        }

        /// <summary>Move an item from the COS inventory into the player's inventory by slot index.</summary>
        public void MoveItemToPlayer(byte slot)
        {
            _ability.MoveItemToPlayer(slot);
        }
    }

    /// <summary>
    /// A vehicle (horse/mount) snapshot.
    /// </summary>
    public class VehiclePetInfo : PetInfo
    {
        /// <summary>
        /// This is typed as a plain Cos, so HasInventory depends on whether this particular object
        /// exposes an Inventory.
        /// </summary>
        private readonly Cos _vehicle;

        internal VehiclePetInfo(Cos vehicle) : base(vehicle)
        {
            _vehicle = vehicle;
        }

        /// <summary>Whether this vehicle has a storage inventory (only vehicles/ability pets, not growth/fellow).</summary>
        public bool HasInventory => _vehicle.Inventory != null;

        /// <summary>Total inventory capacity (0 for growth/fellow).</summary>
        public int Capacity => _vehicle.Inventory?.Capacity ?? 0;

        /// <summary>Free inventory slots (0 for growth/fellow).</summary>
        public int FreeSlots => _vehicle.Inventory?.FreeSlots ?? 0;

        /// <summary>Whether the inventory is full (false for growth/fellow).</summary>
        public bool IsFull => _vehicle.Inventory?.Full ?? false;

        /// <summary>Number of items in the inventory (0 for growth/fellow).</summary>
        public int ItemCount => _vehicle.Inventory?.Count ?? 0;

        /// <summary>Get all items in the COS inventory.</summary>
        public List<ItemInfo> GetAllItems()
        {
            var inv = _vehicle.Inventory;
            if (inv == null) return new List<ItemInfo>();
            return inv.Select(i => new ItemInfo(i)).ToList();
        }

        /// <summary>Get item at a specific slot index.</summary>
        public ItemInfo GetItemAt(int slot)
        {
            var item = _vehicle.Inventory?.GetItemAt((byte)slot);
            return item == null ? null : new ItemInfo(item);
        }

        /// <summary>Find items by name (case-insensitive contains).</summary>
        public List<ItemInfo> FindItemsByName(string name)
        {
            var inv = _vehicle.Inventory;
            if (inv == null) return new List<ItemInfo>();

            // Matching follows AbilityPetInfo.FindItemsByName: a case-insensitive substring match
            // that skips nameless items.
            return inv.Where(i =>
                i.Record?.GetRealName(false)?.Contains(name, StringComparison.OrdinalIgnoreCase) == true)
                .Select(i => new ItemInfo(i))
                .ToList();
        }

        /// <summary>Find the first item by name.</summary>
        public ItemInfo FindItem(string name)
        {
            return FindItemsByName(name).FirstOrDefault();
        }

        /// <summary>Count items by name.</summary>
        public int CountItems(string name)
        {
            var inv = _vehicle.Inventory;
            if (inv == null) return 0;
            return inv.Where(i => i.Record?.GetRealName(false)?.Contains(name, StringComparison.OrdinalIgnoreCase) == true)
                      .Sum(i => i.Amount);
        }

        /// <summary>Mount the vehicle.</summary>
        public bool Mount()
        {
            return _vehicle.Mount();
        }

        /// <summary>Dismount the vehicle.</summary>
        public bool Dismount()
        {
            return _vehicle.Dismount();
        }
    }
}
