/*
 * Two small providers: a flag for whether a block model exists, and an info string.
 */
using System;

namespace LORRAVIA.PropertyDefinitions
{
public interface IBlockModelExistsMeat
{
    bool blockModelExists { get; }
}
public interface IStringProvidingDataProvider 
{
    String InfoString { get; }
}
}
