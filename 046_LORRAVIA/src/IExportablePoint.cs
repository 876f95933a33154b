/*
 * Two export contracts: one writes CSV rows and headers for a named file, the other builds a
 * property tree.
 */
using System.IO;
using devDept.Geometry;

namespace LORRAVIA
{
    public interface IExportableClass
    {
        string GetExportFileName();
        void WriteCSVString(StreamWriter sw);
        string GetHeaders();
    }

    public interface IExportablePoint
    {
        string GetExportFileName();
        RFCPropertyTree buildTree();
    }
}
