using System;
using LORRAVIA;
using devDept.Geometry;
using EyeshotExtensions;
using Serilog;


namespace RS3
{
	// Refine Mesh
	[Obsolete("RefineMesh needs a rewrite")]
	public class RefineMeshAction : UndoableAction
	{
	}
}
