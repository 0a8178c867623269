/*
 * Holds results of graph checks as plain mutable records: ValidationReport for a full pass,
 * CoverageGap for each entry in that report's gap list, and QuickValidationResult for a sampled
 * pass. None of these types computes anything, so whoever fills them sets every value. The second
 * set of property names on each type are aliases over the same backing fields, so a value written
 * under one name reads back under the other.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace vBot.NavMeshApi.NavGraph;

public class ValidationReport
{
	/// <summary>
	/// Defaults to false, so a report that is never filled in reads as not valid.
	/// </summary>
	private bool isValid;

	private int connectedComponents;

	private int mainComponentNodes;

	private float mainComponentPercent;

	/// <summary>
	/// The list fields start as empty lists so callers can add entries without a null check; the
	/// setters can still replace them with any list, null included.
	/// </summary>
	private List<int> invalidNodes = new global::System.Collections.Generic.List<int>();

	private List<int> disconnectedNodes = new global::System.Collections.Generic.List<int>();

	/// <summary>
	/// Each entry holds two ints and a string; FailedArcs returns this same list object, so entries
	/// added under either name show up under both.
	/// </summary>
	private List<(int, int, string)> invalidEdges = new global::System.Collections.Generic.List<(global::System.Int32, global::System.Int32, global::System.String)>();

	private int totalEdgesValidated;

	private int invalidEdgeCount;

	private List<CoverageGap> coverageGaps = new global::System.Collections.Generic.List<global::vBot.NavMeshApi.NavGraph.CoverageGap>();

	/// <summary>
	/// Stays TimeSpan.Zero until the filler sets it.
	/// </summary>
	private TimeSpan validationTime;

	public bool IsValid
	{
		get
		{
			return isValid;
		}
		set
		{
			isValid = value;
		}
	}

	public int ConnectedComponents
	{
		get
		{
			return connectedComponents;
		}
		set
		{
			connectedComponents = value;
		}
	}

	public int MainComponentNodes
	{
		get
		{
			return mainComponentNodes;
		}
		set
		{
			mainComponentNodes = value;
		}
	}

	public float MainComponentPercent
	{
		get
		{
			return mainComponentPercent;
		}
		set
		{
			mainComponentPercent = value;
		}
	}

	public List<int> InvalidNodes
	{
		get
		{
			return invalidNodes;
		}
		set
		{
			invalidNodes = value;
		}
	}

	public List<int> DisconnectedNodes
	{
		get
		{
			return disconnectedNodes;
		}
		set
		{
			disconnectedNodes = value;
		}
	}

	public List<(int, int, string)> InvalidEdges
	{
		get
		{
			return invalidEdges;
		}
		set
		{
			invalidEdges = value;
		}
	}

	public int TotalEdgesValidated
	{
		get
		{
			return totalEdgesValidated;
		}
		set
		{
			totalEdgesValidated = value;
		}
	}

	public int InvalidEdgeCount
	{
		get
		{
			return invalidEdgeCount;
		}
		set
		{
			invalidEdgeCount = value;
		}
	}

	public List<CoverageGap> CoverageGaps
	{
		get
		{
			return coverageGaps;
		}
		set
		{
			coverageGaps = value;
		}
	}

	public TimeSpan ValidationTime
	{
		get
		{
			return validationTime;
		}
		set
		{
			validationTime = value;
		}
	}

	// The validator's names for the same values.
	public int LargestComponentSize { get => MainComponentNodes; set => MainComponentNodes = value; }

	public float LargestComponentPercent { get => MainComponentPercent; set => MainComponentPercent = value; }

	/// <summary>
	/// These get-only aliases read the property on each call, so after InvalidNodes or
	/// DisconnectedNodes is given a new list, the alias returns that new list rather than the old
	/// one.
	/// </summary>
	public List<int> OffMeshNodes => InvalidNodes;

	public List<int> OrphanedNodes => DisconnectedNodes;

	public List<(int, int, string)> FailedArcs => InvalidEdges;

	public int ArcsChecked { get => TotalEdgesValidated; set => TotalEdgesValidated = value; }

	/// <summary>
	/// Writes go straight to invalidEdgeCount; nothing ties this count to the length of FailedArcs,
	/// so the two can differ.
	/// </summary>
	public int MissingSurfaceArcs { get => InvalidEdgeCount; set => InvalidEdgeCount = value; }
}
public class CoverageGap
{
	private ushort regionId;

	private Vector3 position;

	private float nearestNodeDistance;

	public ushort RegionId
	{
		get
		{
			return regionId;
		}
		set
		{
			regionId = value;
		}
	}

	public Vector3 Position
	{
		get
		{
			return position;
		}
		set
		{
			position = value;
		}
	}

	public float NearestNodeDistance
	{
		get
		{
			return nearestNodeDistance;
		}
		set
		{
			nearestNodeDistance = value;
		}
	}

	/// <summary>
	/// Area and DistanceToNearestNeighbor share storage with RegionId and NearestNodeDistance.
	/// </summary>
	public ushort Area { get => RegionId; set => RegionId = value; }

	public float DistanceToNearestNeighbor { get => NearestNodeDistance; set => NearestNodeDistance = value; }
}
public class QuickValidationResult
{
	private int sampledEdges;

	private int invalidEdges;

	private float estimatedErrorRate;

	private TimeSpan validationTime;

	public int SampledEdges
	{
		get
		{
			return sampledEdges;
		}
		set
		{
			sampledEdges = value;
		}
	}

	public int InvalidEdges
	{
		get
		{
			return invalidEdges;
		}
		set
		{
			invalidEdges = value;
		}
	}

	public float EstimatedErrorRate
	{
		get
		{
			return estimatedErrorRate;
		}
		set
		{
			estimatedErrorRate = value;
		}
	}

	public TimeSpan ValidationTime
	{
		get
		{
			return validationTime;
		}
		set
		{
			validationTime = value;
		}
	}

	public int SampleSize { get => SampledEdges; set => SampledEdges = value; }

	public int MissingArcs { get => InvalidEdges; set => InvalidEdges = value; }

	public TimeSpan Elapsed { get => ValidationTime; set => ValidationTime = value; }

	/// <summary>
	/// HealthScore shares the estimatedErrorRate field with no conversion, so a value written as
	/// one reads back unchanged as the other.
	/// </summary>
	public float HealthScore { get => EstimatedErrorRate; set => EstimatedErrorRate = value; }
}
