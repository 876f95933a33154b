/*
 * StreamReader that looks ahead by lines. PeekReadLine reads a line and queues it, ReadLine
 * returns queued lines first in order, and PopPeekedLine drops the oldest queued line.
 */
using System.Collections.Generic;
using System.IO;


namespace LORRAVIA
{
	public class PeekingStreamReader : StreamReader
	{
		#region Fields
		Queue<string> _peeks;
		#endregion

		#region Constructors
		public PeekingStreamReader( Stream stream ) : base( stream ) {
			_peeks = new Queue<string>();
		}
		#endregion

		#region Methods
		public override string ReadLine() {
			if( _peeks.Count > 0 ) {
				return _peeks.Dequeue();
			}

			return base.ReadLine();
		}

		public string PeekReadLine() {
			// Always reads from the stream, so two peeks return two successive lines and queue
			// both.
			string readLine = base.ReadLine();
			_peeks.Enqueue( readLine );
			return readLine;
		}

		public void PopPeekedLine() {
			if( _peeks.Count > 0 ) {
				_peeks.Dequeue();
			}
		}
        #endregion
    }
}
