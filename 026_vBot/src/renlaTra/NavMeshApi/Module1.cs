/*
 * Defines an abstract navigation-mesh base and four sealed, immutable generic holders of 8, 13, 7
 * and 12 values. The base's virtual lookups and raycast return empty or constant results unless a
 * derived class overrides them. Its ToString appends literal text from a string table alongside
 * two values computed from the mesh. Each holder takes all its values once through the
 * constructor, compares them one by one in Equals, folds them into GetHashCode with a multiply-add
 * chain, and prints them as a labelled brace-wrapped list. The holders share no state, and no call
 * order is required.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using System.Runtime.CompilerServices;
using vBot.NavMeshApi.Cells;
using vBot.NavMeshApi.Mathematics;

namespace vBot.NavMeshApi
{
	/// <summary>
	/// A derived mesh must supply Type and Region. The lookup and raycast members are virtual, so a
	/// subclass that does not override them inherits the empty fallbacks below.
	/// </summary>
	public abstract class NavMesh
	{
		public abstract NavMeshType Type { get; }

		public abstract RID Region { get; }

		/// <summary>
		/// The fallback returns null for every index, including negative or out-of-range ones. Code
		/// holding a NavMesh reference must treat null as "no cell".
		/// </summary>
		public virtual NavMeshCell GetNavMeshCell(int index)
		{
			return null;
		}

		/// <summary>
		/// The base neither reads nor writes the ref vector, so the caller's value comes back
		/// unchanged along with a null cell. Because it is passed by ref, an override can write a
		/// resolved position back into the caller's variable.
		/// </summary>
		public virtual NavMeshCell ResolveCellAndHeight(ref System.Numerics.Vector3 offset)
		{
			return null;
		}

		public virtual bool ResolveCellAndHeight(NavMeshTransform position)
		{
			// The result is just whether ConstantProvider.cdv(0) is nonzero. The position argument
			// is never inspected or changed here.
			return ConstantProvider.cdv(0) != 0;
		}

		public virtual NavMeshRaycastResult Raycast(NavMeshTransform src, NavMeshTransform dst, NavMeshRaycastType type, out NavMeshRaycastHit hit)
		{
			// An out parameter must be assigned before returning, so the base clears hit to null.
			// Callers should check the returned result before dereferencing hit.
			hit = null;
			// The returned value is the same provider constant cast to the result enum, and no
			// geometry is tested. An override is needed for any real ray query.
			return (NavMeshRaycastResult)ConstantProvider.cdv(0);
		}

		public override string ToString()
		{
			// The two constructor arguments are the literal-length and hole-count hints of
			// DefaultInterpolatedStringHandler. They only size its initial buffer, so a wrong hint
			// changes allocation, not the resulting text.
			DefaultInterpolatedStringHandler handler = new DefaultInterpolatedStringHandler(ConstantProvider.cdv(1), ConstantProvider.cdv(2));
			// The parts are appended strictly as literal, value, literal, value. The handler is
			// passed by ref so each helper continues the same buffer, and reordering these calls
			// reorders the output.
			InterpolationAppender.clw(ref handler, StringTable.cdp(10233));
			handler.AppendFormatted(dd.cly(this));
			InterpolationAppender.clw(ref handler, StringTable.cdp(9866));
			handler.AppendFormatted(de.cma(this));
			// The handler carries all appended parts into this final call, which produces the
			// returned string. No append should follow it.
			return InterpolationFinisher.cmc(ref handler);
		}
	}
}

/// <summary>
/// Stores eight independently typed values that never change after construction. Two instances are
/// equal when every value matches, not only when they are the same object.
/// </summary>
internal sealed class OffsetSet8<T0, T1, T2, T3, T4, T5, T6, T7>
{
	/// <summary>
	/// DebuggerBrowsable(Never) hides each backing field in debugger views, so only the matching
	/// read-only properties appear there.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _blockOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _linkOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 _voxelOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 _groupOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T4 _labelOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T5 _spawnOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T6 _shapeOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T7 _boundingBoxOffset;

	public T0 BlockOffset => _blockOffset;

	public T1 LinkOffset => _linkOffset;

	public T2 VoxelOffset => _voxelOffset;

	public T3 GroupOffset => _groupOffset;

	public T4 LabelOffset => _labelOffset;

	public T5 SpawnOffset => _spawnOffset;

	public T6 ShapeOffset => _shapeOffset;

	public T7 BoundingBoxOffset => _boundingBoxOffset;

	/// <summary>
	/// DebuggerHidden makes the debugger step over this constructor. Arguments are stored exactly
	/// as given with no validation, so null is accepted for any reference-type parameter.
	/// </summary>
	[DebuggerHidden]
	public OffsetSet8(T0 blockOffset, T1 linkOffset, T2 voxelOffset, T3 groupOffset, T4 labelOffset, T5 spawnOffset, T6 shapeOffset, T7 boundingBoxOffset)
	{
		_blockOffset = blockOffset;
		_linkOffset = linkOffset;
		_voxelOffset = voxelOffset;
		_groupOffset = groupOffset;
		_labelOffset = labelOffset;
		_spawnOffset = spawnOffset;
		_shapeOffset = shapeOffset;
		_boundingBoxOffset = boundingBoxOffset;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		// The as cast yields null when obj is null or another type. That includes this same class
		// closed over different type arguments, and such cases end in false below.
		OffsetSet8<T0, T1, T2, T3, T4, T5, T6, T7> other = obj as OffsetSet8<T0, T1, T2, T3, T4, T5, T6, T7>;
		// The class declares no == operator, so this is a reference-identity test that
		// short-circuits comparing an instance with itself.
		if (this == other)
		{
			return true;
		}
		// Fields are compared in declaration order, and && stops at the first mismatch. The
		// default comparer uses IEquatable<T> when the type implements it, otherwise
		// object.Equals, and treats two nulls as equal.
		if (other != null && EqualityComparer<T0>.Default.Equals(_blockOffset, other._blockOffset) && EqualityComparer<T1>.Default.Equals(_linkOffset, other._linkOffset) && EqualityComparer<T2>.Default.Equals(_voxelOffset, other._voxelOffset) && EqualityComparer<T3>.Default.Equals(_groupOffset, other._groupOffset) && EqualityComparer<T4>.Default.Equals(_labelOffset, other._labelOffset) && EqualityComparer<T5>.Default.Equals(_spawnOffset, other._spawnOffset) && EqualityComparer<T6>.Default.Equals(_shapeOffset, other._shapeOffset))
		{
			return EqualityComparer<T7>.Default.Equals(_boundingBoxOffset, other._boundingBoxOffset);
		}
		return false;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Starting from seed·m, each field does h = h·m + fieldHash with m = -1521134295, wrapping
		// on overflow. For hashes h0..h7 this gives seed·m^8 + h0·m^7 + … + h7 (mod 2^32). A
		// value's position therefore matters, so swapping two values normally changes the hash. A
		// null field contributes 0. Equal instances hash equally because both methods use the same
		// default comparers.
		return (((((((unchecked(142606198 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_blockOffset)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_linkOffset)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(_voxelOffset)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(_groupOffset)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(_labelOffset)) * -1521134295 + EqualityComparer<T5>.Default.GetHashCode(_spawnOffset)) * -1521134295 + EqualityComparer<T6>.Default.GetHashCode(_shapeOffset)) * -1521134295 + EqualityComparer<T7>.Default.GetHashCode(_boundingBoxOffset);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// Doubled braces print as literal braces. Placeholders {0}–{7} match the array indices
		// filled below, so adding a value means extending both the format and the array.
		string format = "{{ BlockOffset = {0}, LinkOffset = {1}, VoxelOffset = {2}, GroupOffset = {3}, LabelOffset = {4}, Offset5 = {5}, Offset6 = {6}, BoundingBoxOffset = {7} }}";
		object[] array = new object[8];
		// The ?. turns a null reference-type value into a null argument instead of throwing.
		// Value-type fields are never null and always convert.
		array[0] = _blockOffset?.ToString();
		array[1] = _linkOffset?.ToString();
		array[2] = _voxelOffset?.ToString();
		array[3] = _groupOffset?.ToString();
		array[4] = _labelOffset?.ToString();
		array[5] = _spawnOffset?.ToString();
		array[6] = _shapeOffset?.ToString();
		array[7] = _boundingBoxOffset?.ToString();
		return db.clu(null, format, array);
	}
}

/// <summary>
/// Holds thirteen read-only values with the same value semantics as the eight-value holder.
/// </summary>
internal sealed class PrimitiveOffsetSet13<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _primMtrlSetOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _primMeshOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 _primBranchOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 _primAnimationOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T4 _primMeshGroupOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T5 _primAniGroupOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T6 _modPaletteOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T7 _navMeshObjOffset;

	/// <summary>
	/// The five trailing values are typed like the rest, and the class itself places no constraint
	/// on them.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T8 _intValue0;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T9 _intValue1;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T10 _intValue2;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T11 _intValue3;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T12 _intValue4;

	public T0 PrimMtrlSetOffset => _primMtrlSetOffset;

	public T1 PrimMeshOffset => _primMeshOffset;

	public T2 PrimBranchOffset => _primBranchOffset;

	public T3 PrimAnimationOffset => _primAnimationOffset;

	public T4 PrimMeshGroupOffset => _primMeshGroupOffset;

	public T5 PrimAniGroupOffset => _primAniGroupOffset;

	public T6 ModPaletteOffset => _modPaletteOffset;

	public T7 NavMeshObjOffset => _navMeshObjOffset;

	public T8 IntValue0 => _intValue0;

	public T9 IntValue1 => _intValue1;

	public T10 IntValue2 => _intValue2;

	public T11 IntValue3 => _intValue3;

	public T12 IntValue4 => _intValue4;

	/// <summary>
	/// Every value is copied into its readonly field once, and no setter exists afterwards. That
	/// immutability keeps the hash stable while an instance sits in a hash-based collection.
	/// </summary>
	[DebuggerHidden]
	public PrimitiveOffsetSet13(T0 primMtrlSetOffset, T1 primMeshOffset, T2 primBranchOffset, T3 primAnimationOffset, T4 primMeshGroupOffset, T5 primAniGroupOffset, T6 modPaletteOffset, T7 navMeshObjOffset, T8 intValue0, T9 intValue1, T10 intValue2, T11 intValue3, T12 intValue4)
	{
		_primMtrlSetOffset = primMtrlSetOffset;
		_primMeshOffset = primMeshOffset;
		_primBranchOffset = primBranchOffset;
		_primAnimationOffset = primAnimationOffset;
		_primMeshGroupOffset = primMeshGroupOffset;
		_primAniGroupOffset = primAniGroupOffset;
		_modPaletteOffset = modPaletteOffset;
		_navMeshObjOffset = navMeshObjOffset;
		_intValue0 = intValue0;
		_intValue1 = intValue1;
		_intValue2 = intValue2;
		_intValue3 = intValue3;
		_intValue4 = intValue4;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		// A null obj or a holder with other type arguments leaves other null, so the method
		// returns false after the identity test fails.
		PrimitiveOffsetSet13<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> other = obj as PrimitiveOffsetSet13<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>;
		if (this == other)
		{
			return true;
		}
		// All thirteen values must match for true. The twelve tested here short-circuit, and the
		// thirteenth decides the result on the next line.
		if (other != null && EqualityComparer<T0>.Default.Equals(_primMtrlSetOffset, other._primMtrlSetOffset) && EqualityComparer<T1>.Default.Equals(_primMeshOffset, other._primMeshOffset) && EqualityComparer<T2>.Default.Equals(_primBranchOffset, other._primBranchOffset) && EqualityComparer<T3>.Default.Equals(_primAnimationOffset, other._primAnimationOffset) && EqualityComparer<T4>.Default.Equals(_primMeshGroupOffset, other._primMeshGroupOffset) && EqualityComparer<T5>.Default.Equals(_primAniGroupOffset, other._primAniGroupOffset) && EqualityComparer<T6>.Default.Equals(_modPaletteOffset, other._modPaletteOffset) && EqualityComparer<T7>.Default.Equals(_navMeshObjOffset, other._navMeshObjOffset) && EqualityComparer<T8>.Default.Equals(_intValue0, other._intValue0) && EqualityComparer<T9>.Default.Equals(_intValue1, other._intValue1) && EqualityComparer<T10>.Default.Equals(_intValue2, other._intValue2) && EqualityComparer<T11>.Default.Equals(_intValue3, other._intValue3))
		{
			return EqualityComparer<T12>.Default.Equals(_intValue4, other._intValue4);
		}
		return false;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Same chain with a different seed: seed·m^13 + h0·m^12 + … + h12, wrapped to 32 bits. Two
		// holders of different arity with identical leading values therefore still start from
		// distinct seeds.
		return ((((((((((((unchecked(-185312126 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_primMtrlSetOffset)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_primMeshOffset)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(_primBranchOffset)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(_primAnimationOffset)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(_primMeshGroupOffset)) * -1521134295 + EqualityComparer<T5>.Default.GetHashCode(_primAniGroupOffset)) * -1521134295 + EqualityComparer<T6>.Default.GetHashCode(_modPaletteOffset)) * -1521134295 + EqualityComparer<T7>.Default.GetHashCode(_navMeshObjOffset)) * -1521134295 + EqualityComparer<T8>.Default.GetHashCode(_intValue0)) * -1521134295 + EqualityComparer<T9>.Default.GetHashCode(_intValue1)) * -1521134295 + EqualityComparer<T10>.Default.GetHashCode(_intValue2)) * -1521134295 + EqualityComparer<T11>.Default.GetHashCode(_intValue3)) * -1521134295 + EqualityComparer<T12>.Default.GetHashCode(_intValue4);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// Placeholders {0}–{12} line up one-to-one with the thirteen array slots below. A missing
		// slot would make formatting fail on the unmatched index.
		string format = "{{ PrimMtrlSetOffset = {0}, PrimMeshOffset = {1}, PrimBranchOffset = {2}, PrimAnimationOffset = {3}, PrimMeshGroupOffset = {4}, PrimAniGroupOffset = {5}, ModPaletteOffset = {6}, NavMeshObjOffset = {7}, Int0 = {8}, Int1 = {9}, Int2 = {10}, Int3 = {11}, Int4 = {12} }}";
		object[] array = new object[13];
		array[0] = _primMtrlSetOffset?.ToString();
		array[1] = _primMeshOffset?.ToString();
		array[2] = _primBranchOffset?.ToString();
		array[3] = _primAnimationOffset?.ToString();
		array[4] = _primMeshGroupOffset?.ToString();
		array[5] = _primAniGroupOffset?.ToString();
		array[6] = _modPaletteOffset?.ToString();
		array[7] = _navMeshObjOffset?.ToString();
		// As with the other values, ?. keeps a null reference from throwing and passes null to the
		// formatter.
		array[8] = _intValue0?.ToString();
		array[9] = _intValue1?.ToString();
		array[10] = _intValue2?.ToString();
		array[11] = _intValue3?.ToString();
		array[12] = _intValue4?.ToString();
		return db.clu(null, format, array);
	}
}

/// <summary>
/// Holds seven read-only values compared, hashed and printed in the same field-by-field way as the
/// other holders.
/// </summary>
internal sealed class ResourceOffsetSet7<T0, T1, T2, T3, T4, T5, T6>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _navMeshObjOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _resObjListOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 _intValue0;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 _intValue1;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T4 _intValue2;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T5 _intValue3;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T6 _intValue4;

	public T0 NavMeshObjOffset => _navMeshObjOffset;

	public T1 ResObjListOffset => _resObjListOffset;

	public T2 IntValue0 => _intValue0;

	public T3 IntValue1 => _intValue1;

	public T4 IntValue2 => _intValue2;

	public T5 IntValue3 => _intValue3;

	public T6 IntValue4 => _intValue4;

	[DebuggerHidden]
	public ResourceOffsetSet7(T0 navMeshObjOffset, T1 resObjListOffset, T2 intValue0, T3 intValue1, T4 intValue2, T5 intValue3, T6 intValue4)
	{
		// Assignment order follows the parameter list exactly, so constructor arguments must be
		// given in that positional order.
		_navMeshObjOffset = navMeshObjOffset;
		_resObjListOffset = resObjListOffset;
		_intValue0 = intValue0;
		_intValue1 = intValue1;
		_intValue2 = intValue2;
		_intValue3 = intValue3;
		_intValue4 = intValue4;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		// A failed cast gives null, and the identity test then falls through to the null guard in
		// the next condition.
		ResourceOffsetSet7<T0, T1, T2, T3, T4, T5, T6> other = obj as ResourceOffsetSet7<T0, T1, T2, T3, T4, T5, T6>;
		if (this == other)
		{
			return true;
		}
		// Six values are tested here in declaration order, and the seventh supplies the final
		// result only when all six match.
		if (other != null && EqualityComparer<T0>.Default.Equals(_navMeshObjOffset, other._navMeshObjOffset) && EqualityComparer<T1>.Default.Equals(_resObjListOffset, other._resObjListOffset) && EqualityComparer<T2>.Default.Equals(_intValue0, other._intValue0) && EqualityComparer<T3>.Default.Equals(_intValue1, other._intValue1) && EqualityComparer<T4>.Default.Equals(_intValue2, other._intValue2) && EqualityComparer<T5>.Default.Equals(_intValue3, other._intValue3))
		{
			return EqualityComparer<T6>.Default.Equals(_intValue4, other._intValue4);
		}
		return false;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Result is seed·m^7 + h0·m^6 + … + h6 under unchecked wraparound. For example, if every
		// value hashed to 0, only the seed term seed·m^7 would remain.
		return ((((((unchecked(925515305 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_navMeshObjOffset)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_resObjListOffset)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(_intValue0)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(_intValue1)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(_intValue2)) * -1521134295 + EqualityComparer<T5>.Default.GetHashCode(_intValue3)) * -1521134295 + EqualityComparer<T6>.Default.GetHashCode(_intValue4);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// Seven placeholders, {0}–{6}, match the seven array entries filled below.
		string format = "{{ NavMeshObjOffset = {0}, ResObjListOffset = {1}, Int0 = {2}, Int1 = {3}, Int2 = {4}, Int3 = {5}, Int4 = {6} }}";
		object[] array = new object[7];
		array[0] = _navMeshObjOffset?.ToString();
		array[1] = _resObjListOffset?.ToString();
		array[2] = _intValue0?.ToString();
		array[3] = _intValue1?.ToString();
		array[4] = _intValue2?.ToString();
		array[5] = _intValue3?.ToString();
		array[6] = _intValue4?.ToString();
		return db.clu(null, format, array);
	}
}

/// <summary>
/// Holds twelve read-only values. Like the other holders, it is sealed and only a full positional
/// constructor call can set them.
/// </summary>
internal sealed class MeshOffsetSet12<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 _vertexOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 _skinOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 _faceOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 _clothVertexOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T4 _clothEdgeOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T5 _boundingBoxOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T6 _occlusionPortalOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T7 _navMeshObjOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T8 _skinedNavMeshOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T9 _extraOffset;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T10 _intValue1;

	/// <summary>
	/// The last value is stored and compared exactly like the others, whatever its type.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T11 _structOption;

	public T0 VertexOffset => _vertexOffset;

	public T1 SkinOffset => _skinOffset;

	public T2 FaceOffset => _faceOffset;

	public T3 ClothVertexOffset => _clothVertexOffset;

	public T4 ClothEdgeOffset => _clothEdgeOffset;

	public T5 BoundingBoxOffset => _boundingBoxOffset;

	public T6 OcclusionPortalOffset => _occlusionPortalOffset;

	public T7 NavMeshObjOffset => _navMeshObjOffset;

	public T8 SkinedNavMeshOffset => _skinedNavMeshOffset;

	public T9 ExtraOffset => _extraOffset;

	public T10 IntValue1 => _intValue1;

	public T11 StructOption => _structOption;

	/// <summary>
	/// Stores the twelve arguments as given, with no range or null checks. Any validation of the
	/// values falls to the code that supplies them.
	/// </summary>
	[DebuggerHidden]
	public MeshOffsetSet12(T0 vertexOffset, T1 skinOffset, T2 faceOffset, T3 clothVertexOffset, T4 clothEdgeOffset, T5 boundingBoxOffset, T6 occlusionPortalOffset, T7 navMeshObjOffset, T8 skinedNavMeshOffset, T9 extraOffset, T10 intValue1, T11 structOption)
	{
		_vertexOffset = vertexOffset;
		_skinOffset = skinOffset;
		_faceOffset = faceOffset;
		_clothVertexOffset = clothVertexOffset;
		_clothEdgeOffset = clothEdgeOffset;
		_boundingBoxOffset = boundingBoxOffset;
		_occlusionPortalOffset = occlusionPortalOffset;
		_navMeshObjOffset = navMeshObjOffset;
		_skinedNavMeshOffset = skinedNavMeshOffset;
		_extraOffset = extraOffset;
		_intValue1 = intValue1;
		_structOption = structOption;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		// Identity is tested first, so comparing an instance with itself returns true without
		// touching any value.
		MeshOffsetSet12<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> other = obj as MeshOffsetSet12<T0, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>;
		if (this == other)
		{
			return true;
		}
		// The eleven values here are tested in order, so a mismatch early in the list skips
		// comparing the rest. The twelfth value settles the result on the next line.
		if (other != null && EqualityComparer<T0>.Default.Equals(_vertexOffset, other._vertexOffset) && EqualityComparer<T1>.Default.Equals(_skinOffset, other._skinOffset) && EqualityComparer<T2>.Default.Equals(_faceOffset, other._faceOffset) && EqualityComparer<T3>.Default.Equals(_clothVertexOffset, other._clothVertexOffset) && EqualityComparer<T4>.Default.Equals(_clothEdgeOffset, other._clothEdgeOffset) && EqualityComparer<T5>.Default.Equals(_boundingBoxOffset, other._boundingBoxOffset) && EqualityComparer<T6>.Default.Equals(_occlusionPortalOffset, other._occlusionPortalOffset) && EqualityComparer<T7>.Default.Equals(_navMeshObjOffset, other._navMeshObjOffset) && EqualityComparer<T8>.Default.Equals(_skinedNavMeshOffset, other._skinedNavMeshOffset) && EqualityComparer<T9>.Default.Equals(_extraOffset, other._extraOffset) && EqualityComparer<T10>.Default.Equals(_intValue1, other._intValue1))
		{
			return EqualityComparer<T11>.Default.Equals(_structOption, other._structOption);
		}
		return false;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Twelve values fold into seed·m^12 + h0·m^11 + … + h11 (mod 2^32), using the same
		// multiplier as the other holders but a different seed.
		return (((((((((((unchecked(1265697523 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(_vertexOffset)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(_skinOffset)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(_faceOffset)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(_clothVertexOffset)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(_clothEdgeOffset)) * -1521134295 + EqualityComparer<T5>.Default.GetHashCode(_boundingBoxOffset)) * -1521134295 + EqualityComparer<T6>.Default.GetHashCode(_occlusionPortalOffset)) * -1521134295 + EqualityComparer<T7>.Default.GetHashCode(_navMeshObjOffset)) * -1521134295 + EqualityComparer<T8>.Default.GetHashCode(_skinedNavMeshOffset)) * -1521134295 + EqualityComparer<T9>.Default.GetHashCode(_extraOffset)) * -1521134295 + EqualityComparer<T10>.Default.GetHashCode(_intValue1)) * -1521134295 + EqualityComparer<T11>.Default.GetHashCode(_structOption);
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// Placeholders {0}–{11} correspond to the twelve array indices assigned below, in
		// declaration order of the fields.
		string format = "{{ VertexOffset = {0}, SkinOffset = {1}, FaceOffset = {2}, ClothVertexOffset = {3}, ClothEdgeOffset = {4}, BoundingBoxOffset = {5}, OcclusionPortalOffset = {6}, NavMeshObjOffset = {7}, SkinedNavMeshOffset = {8}, Offset9 = {9}, Int1 = {10}, StructOption = {11} }}";
		object[] array = new object[12];
		array[0] = _vertexOffset?.ToString();
		array[1] = _skinOffset?.ToString();
		array[2] = _faceOffset?.ToString();
		array[3] = _clothVertexOffset?.ToString();
		array[4] = _clothEdgeOffset?.ToString();
		array[5] = _boundingBoxOffset?.ToString();
		array[6] = _occlusionPortalOffset?.ToString();
		array[7] = _navMeshObjOffset?.ToString();
		array[8] = _skinedNavMeshOffset?.ToString();
		array[9] = _extraOffset?.ToString();
		array[10] = _intValue1?.ToString();
		// The last slot is filled like the others, so a null reference value prints as an empty
		// entry rather than throwing.
		array[11] = _structOption?.ToString();
		return db.clu(null, format, array);
	}
}
