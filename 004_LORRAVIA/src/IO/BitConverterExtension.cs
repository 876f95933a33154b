using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using devDept.Geometry;

namespace LORRAVIA.IO {
  public static class BitConverterExtension {
    /// <summary>
    /// Converts string array to byte array by prefixing each array
    /// item with a byte size of UTF-8 encoded string
    /// </summary>
    public static byte[] GetBytes( this IEnumerable<string> strings ) {
      // Each item is a 4-byte length in machine byte order, then its UTF-8 bytes. For example,
      // "ab" becomes 2,0,0,0,'a','b' on little-endian machines.
      return strings.SelectMany(
        s => {
          var str_bytes = Encoding.UTF8.GetBytes( s );
          return BitConverter.GetBytes( str_bytes.Length ).Concat( str_bytes );
        }
      ).ToArray();
    }
    public static byte[] GetBytes( this string s ) {
      var str_bytes = Encoding.UTF8.GetBytes( s );
      return BitConverter.GetBytes( str_bytes.Length ).Concat( str_bytes ).ToArray();
    }
    public static string ToString( this byte[] bytes, int start_index, out int byte_count ) {
      var l = BitConverter.ToInt32( bytes, start_index );
      // The count includes the 4-byte length prefix, so the caller can add it to start_index to
      // reach the next item.
      byte_count = l + 4;
      return Encoding.UTF8.GetString( bytes, start_index + 4, l );
    }
    public static byte[] GetBytes( Point3D point ) {
      // Writes 24 bytes per point, X then Y then Z as 8-byte doubles, matching ToPoint3D.
      return new double[] { point.X, point.Y, point.Z }
        .SelectMany( BitConverter.GetBytes )
        .ToArray();
    }
    public static byte[] GetBytes( IEnumerable<Point3D> points ) {
      return points.SelectMany( GetBytes ).ToArray();
    }
    /// <summary>
    /// Converts byte array to point enumerable, assumes each
    /// point goes in sequential order without any space between
    /// points in the input byte array
    /// </summary>
    public static IEnumerable<Point3D> ToPointEnumerable( byte[] bytes ) {
      var point_size = 3 * 8;
      var start_index = 0;
      // Trailing bytes fewer than one point (24 bytes) are ignored silently.
      while( bytes.Length - start_index >= point_size ) {
        yield return ToPoint3D( bytes, start_index );
        start_index += point_size;
      }
    }
    public static Point3D ToPoint3D( byte[] bytes, int start_index = 0 ) {
      // Returns null instead of throwing when fewer than 24 bytes remain.
      if( bytes.Length - start_index < 3 * 8 ) { return null; }
      var x = BitConverter.ToDouble( bytes, start_index );
      var y = BitConverter.ToDouble( bytes, start_index + 8 );
      var z = BitConverter.ToDouble( bytes, start_index + 16 );
      return new Point3D( x, y, z );
    }
    /// <summary>
    /// Converts single dimension array of ints to byte array
    /// </summary>
    public static byte[] GetBytes( this IEnumerable<int> array ) {
      if( array == null ) {
        throw new ArgumentNullException( nameof( array ) );
      }
      return array.SelectMany( i => BitConverter.GetBytes( i ) ).ToArray();
    }
    /// <summary>
    /// Converts array of int arrays to byte array. The output byte
    /// array must be manually changed back to array of int arrays
    /// </summary>
    public static byte[] GetBytes( List<List<int>> ints ) {
      if( ints == null ) {
        throw new ArgumentNullException( nameof( ints ) );
      }
      return ints.SelectMany( l => {
        var ints_as_bytes = l.SelectMany( i => BitConverter.GetBytes( i ) );
        return BitConverter.GetBytes( l.Count ).Concat( ints_as_bytes );
      } ).ToArray();
    }
    /// <summary>
    /// Convert byte array to string array where each string byte length
    /// is encoded as bytes in 4 bytes. Default start index is 0, default
    /// max item count is all the items starting from start index
    /// </summary>
    public static IEnumerable<string> ToStringArray(
      this byte[] bytes, int start = 0, int max_items = int.MaxValue
      ) {
      return _to_string_array( bytes, start, max_items ).Select( s => s.item );
    }
    public static IEnumerable<string> ToStringArray(
      this byte[] bytes, out int byte_count, int start = 0, int max_items = int.MaxValue
      ) {
      var items = new List<string>();
      byte_count = 0;
      var d_items = _to_string_array( bytes, start, max_items );
      foreach( var i in d_items ) {
        items.Add( i.item );
        byte_count += i.byte_count;
      }
      return items;
    }
    public static IEnumerable<(string item, int byte_count)> _to_string_array(
      byte[] bytes, int start = 0, int max_items = int.MaxValue
    ) {
      var position = start;
      // Stops at the end of the array or after max_items strings. A truncated trailing prefix or
      // string makes BitConverter or GetString throw rather than being skipped.
      while( position < bytes.Length && max_items > 0 ) {
        var str_byte_count = BitConverter.ToInt32( bytes, position );
        position += 4;
        var str = Encoding.UTF8.GetString( bytes, position, str_byte_count );
        position += str_byte_count;
        // The reported size includes the 4-byte prefix, so summing sizes gives the total bytes
        // consumed.
        yield return (str, str_byte_count + 4);
        max_items--;
      }
    }
    /// <summary>
    /// Converts an array of bytes into int32 array
    /// </summary>
    public static IEnumerable<int> ToInt32Array( this byte[] bytes, int start_index = 0, int length_in_bytes = -1 ) {
      if( bytes == null ) {
        throw new ArgumentNullException( nameof( bytes ) );
      }
      // A negative length means read to the end of the array, counted from start_index.
      length_in_bytes = length_in_bytes < 0 ? bytes.Length - start_index : length_in_bytes;
      for( var i = 0; i < length_in_bytes; i += 4 ) {
        yield return BitConverter.ToInt32( bytes, start_index + i );
      }
    }
    /// <summary>
    /// Reads the layout written by GetBytes(List&lt;List&lt;int&gt;&gt;), an int count of items
    /// followed by that many ints. For example, two items {7,8} give 4+8 = 12 bytes.
    /// </summary>
    public static IEnumerable<List<int>> ToArrayOfInt32Arrays( this byte[] bytes ) {
      if( bytes == null ) {
        throw new ArgumentNullException( nameof( bytes ) );
      }
      var position = 0;
      while( position < bytes.Length ) {
        var length = BitConverter.ToInt32( bytes, position );
        position += 4;
        // The prefix counts ints, not bytes, unlike the string prefixes, so it is scaled by 4
        // here.
        var byte_count = length * 4;
        yield return ToInt32Array( bytes, position, byte_count ).ToList();
        position += byte_count;
      }
    }
  }
}
