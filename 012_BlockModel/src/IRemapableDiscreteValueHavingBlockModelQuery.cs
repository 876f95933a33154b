using System;
using System.Diagnostics.Contracts;

namespace BlockModel
{
//this interface handles the nasty issue of having properties in our Block Model that are strings.
//in theory a block model can be segmented on a per chunk basis by material defining which material
//is present at each index. each chunk can be shuffled however you would like, but our main block model
//will have its integers remapped. Ex: In the first chunk apples are 0, and frogs are 1. In the second chunk
//frogs are 0 and apples are 1. However when combining the two block models, we will remap based on the chunk
//so that apples are 0 frogs are 1, and for example taters are 3.

	public interface IRemapableDiscreteValueHavingBlockModelQuery<T> :IDiscreteValueHavingBlockModelQuery<string>, IValueHavingBlockModelQuery<string>
	{

		void Remap(Func<string,string> mappingFunction);
	}
}
