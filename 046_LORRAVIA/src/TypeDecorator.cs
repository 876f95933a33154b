/*
 * Names a group of types with a kind. The associated sequence is stored as given. Equality is not
 * overridden, so instances compare by reference.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public class TypeDecorator
    {

        public string Name{ get; }
        public TypeDecoratorKind Kind { get; }
        public IEnumerable<Type> AssociatedTypes { get; }

        public TypeDecorator(string name, TypeDecoratorKind kind, IEnumerable<Type> associatedTypes)
        {
            Name = name;
            Kind = kind;
            AssociatedTypes = associatedTypes;
        }

        /// <summary>
        /// Shared marker for "no decorator", with an empty name and no types.
        /// </summary>
        public static readonly TypeDecorator EMPTY = new TypeDecorator("", TypeDecoratorKind.NONE, new List<Type>());
        
        public override string ToString()
        {
            return Name;
        }
    }

}
