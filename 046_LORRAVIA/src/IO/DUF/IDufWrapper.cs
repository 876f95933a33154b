/*
 * Disposable wrapper whose LoadEntities returns a list of Eyeshot entities.
 */
using Deswik.Entities.Cad;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;

namespace LORRAVIA.IO.DUF
{
	public interface IDufWrapper : IDisposable
	{
		List<Entity> LoadEntities();
	}
}
