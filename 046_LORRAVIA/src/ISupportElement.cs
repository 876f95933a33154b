/*
 * Staged, serializable element contract whose fromSerialObject reads from a BinaryReader, given a
 * version and an id-to-object map.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
	public interface ISupportElement : IStagedElement, ISerialHierarchicalConvertible
	{
		void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<String, Object> idToObjectMap);
	}
}
