/*
 * Part of the Main party view: it holds a shared bold font, a method that switches four buttons
 * together, and two small nested types. BuffEntry stores a named group of buff ids under several
 * alias property names. SkillComboItem wraps a skill and supplies its list text through ToString,
 * falling back to lookup strings.
 */
using System.Collections.Generic;
using System.Drawing;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Controls;
using vBot.Core.Objects.Skill;

namespace vBot.Party.Views
{
    public partial class Main
        : DoubleBufferedControl
    {
        /// <summary>
        /// Static, so every Main instance shares this one bold 9.75pt Segoe UI font.
        /// </summary>
        private static readonly Font highlightFont = new Font("Segoe UI", 9.75f, FontStyle.Bold);

        /// <summary>
        /// All four buttons get the same state: enabled only when ValueLookup.bus(0) is non-zero,
        /// read once per button.
        /// </summary>
        private void UpdateButtonStates()
        {
            settingsButton.Enabled = ValueLookup.bus( 0 ) != 0;
            reformButton.Enabled = ValueLookup.bus( 0 ) != 0;
            joinButton.Enabled = ValueLookup.bus( 0 ) != 0;
            formButton.Enabled = ValueLookup.bus( 0 ) != 0;
        }

        public class BuffEntry
        {
            private string name;
            private string group;
            private List<uint> buffs;
            private string note;

            public string Name { get { return name; } set { name = value; } }
            public string Group { get { return group; } set { group = value; } }
            public List<uint> Buffs { get { return buffs; } set { buffs = value; } }
            public string Note { get { return note; } set { note = value; } }

            // The names the profile table and the buffing half use for the same fields.
            public List<uint> Ids { get => Buffs; set => Buffs = value; }
            /// <summary>
            /// Ids, BuffIds and Buffs all share one field, so assigning through any of them
            /// replaces the list for all three.
            /// </summary>
            public List<uint> BuffIds { get => Buffs; set => Buffs = value; }
            /// <summary>
            /// Key and Source both read and write Group, so setting one changes the other.
            /// </summary>
            public string Key { get => Group; set => Group = value; }
            public string Source { get => Group; set => Group = value; }
            public string Label { get => Note; set => Note = value; }
            public string DisplayName { get => Note; set => Note = value; }

            /// <summary>
            /// Buffs starts as an empty list so items can be added at once, though a setter can
            /// still assign null.
            /// </summary>
            public BuffEntry()
            {
                Buffs = new List<uint>();
            }
        }

        internal sealed class SkillComboItem
        {
            private readonly SkillInfo skill;

            public SkillInfo Skill
            {
                get { return skill; }
            }

            public SkillComboItem( SkillInfo skill )
            {
                this.skill = skill;
            }

            /// <summary>
            /// A null skill gives the 40130 lookup text; a skill without a reference skill, or
            /// whose real name is null, gives the 38103 text.
            /// </summary>
            public override string ToString()
            {
                string text;
                if ( Skill != null )
                {
                    RefSkill refSkill = Skill.ReferenceSkill;
                    text = refSkill == null ? null : refSkill.GetRealName();
                    if ( text == null )
                    {
                        return StringLookup.bum( 38103 );
                    }
                }
                else
                {
                    text = StringLookup.bum( 40130 );
                }
                return text;
            }

            /// <summary>
            /// Wraps null, so this shared item always shows the 40130 lookup text.
            /// </summary>
            public static readonly SkillComboItem Instance = new SkillComboItem( null );
        }
    }
}
