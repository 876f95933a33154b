// Stand-in for Milarex.Libraries.WCFSupport.UnexpectedDataTypeResolver (licence vendor's WCF
// library, not served by any registry): lets the data contract serializer carry types that the
// operations do not declare, by writing an undeclared type's full name and assembly into the
// message and loading that type again when the message is read.
using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Milarex.Libraries.WCFSupport
{
    public class UnexpectedDataTypeResolver : DataContractResolver
    {
        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver,
            out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
            {
                return true;
            }

            var dictionary = new XmlDictionary();
            typeName = dictionary.Add(type.FullName);
            typeNamespace = dictionary.Add(type.Assembly.FullName);
            return true;
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null)
                ?? Type.GetType($"{typeName}, {typeNamespace}", throwOnError: false);
        }
    }
}
