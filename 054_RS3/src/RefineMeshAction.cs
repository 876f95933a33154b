using System;
using LORRAVIA;
using devDept.Geometry;
using EyeshotExtensions;
using Serilog;

using static Tooler.LogExtension;
using static Tooler.LogLocation;

namespace RS3
{
	// Refine Mesh
	[Obsolete("RefineMesh needs a rewrite")]
	public class RefineMeshAction : UndoableAction
	{
	}
}
