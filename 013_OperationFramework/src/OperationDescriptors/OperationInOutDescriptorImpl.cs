/*
 * Describes one named input or output: its value type and the metadata attached to it. All three
 * constructors need a name and type description. The first shares the given MetaDataSet instance,
 * the second builds a new set from the entries, and the third uses an empty set, so MetaData is
 * never null from that constructor.
 */
using OperationFramework.MetaData;
using System.Collections.Generic;
using System.Linq;

namespace OperationFramework.OperationDescriptors
{
    public sealed class OperationInOutDescriptorImpl<T> : OperationInOutDescriptor<T>
    {

        public OperationInOutDescriptorImpl(string name, OperationValueTypeDescriptor<T> typeDescriptor, MetaDataSet metaData)
        {
            Name=name;
            TypeDescription=typeDescriptor;
            MetaData=metaData;
        }

        /// <summary>
        /// Passing a null sequence here fails in the MetaDataSet copy.
        /// </summary>
        public OperationInOutDescriptorImpl(string name, OperationValueTypeDescriptor<T> typeDescriptor, IEnumerable<IMetaData> metaData)
        {
            Name=name;
            TypeDescription=typeDescriptor;
            MetaData=new MetaDataSet(metaData);
        }

        public OperationInOutDescriptorImpl(string name, OperationValueTypeDescriptor<T> typeDescriptor)
        {
            Name=name;
            TypeDescription=typeDescriptor;
            MetaData=new MetaDataSet(Enumerable.Empty<IMetaData>());
        }

        public OperationValueTypeDescriptor<T> TypeDescription { get; }

        public string Name { get; }

        public MetaDataSet MetaData { get; }
        /// <summary>
        /// Exposes the typed description through the untyped interface.
        /// </summary>
        OperationValueTypeDescriptor OperationInOutDescriptor.TypeDescription=>TypeDescription;
    }
}
