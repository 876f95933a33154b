/*
 * Reads a binary token file: signature characters, an Int64 offset of the table of contents, then
 * data sections, with the table at that offset. The table is an Int32 count followed by entries of
 * an Int64 position and a length-prefixed name. Open loads it into a name-to-position map plus a
 * list in table order. Callers then use SeekToToken and read through Reader, using IsEndOfSection
 * to find where a section stops. TokenExists and SeekToToken need a successful Open, because the
 * map and list are null before it and after Close.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LORRAVIA
{
    public class TokenFileReader
    {
        public TokenFileReader()
        {
            Reader = null;
            _lastAccessedToken = -1;
            _posTOC = -1;
            _tokenPositions = null;
            _tokenNames = null;
        }
        public bool Open(string filePath)
        {
            bool isOpened = false;

            // Any exception while opening or reading the table turns into a false result.
            try
            {
                FileStream stream;
                stream = Alphaleonis.Win32.Filesystem.File.Open(filePath, FileMode.Open, FileAccess.Read);
                
                Reader = new BinaryReader(stream);
                isOpened = ReadTOC();
            }
            catch
            {
                isOpened = false;
            }
            // A failed open leaves no partial table behind.
            if (!isOpened)
            {
                _posTOC = -1;
                _tokenPositions = null;
                _tokenNames = null;
            }

            return isOpened;
        }
        
        public BinaryReader Reader { get; private set; }

        private bool ReadTOC()
        {
            bool isTokenFileOpened = false;
            // A file shorter than the signature yields fewer characters, so the comparison fails.
            string fileSignature = new string(Reader.ReadChars(SIGNATURE.Length));

            if (String.Compare(fileSignature, SIGNATURE) == 0)
            {
                // The table offset counts from the start of the file.
                _posTOC = Reader.ReadInt64();

                //try to seek to the token-name/position table-of-contents start
                if (Reader.BaseStream.Seek(_posTOC, SeekOrigin.Begin) == _posTOC)
                {
                    //read the number of tokens in the token-name/position table-of-contents
                    int count = Reader.ReadInt32();

                    //read through the token-name/position table of contents
                    if (-1 < count)
                    {
                        // A count of 0 opens successfully with an empty table; any bad entry below
                        // sets the result back to false.
                        isTokenFileOpened = true;
                        _tokenPositions = new Dictionary<string, long>(count);
                        _tokenNames = new List<string>(count);
                        for (int i = 0; i < count; i++)
                        {
                            long pos = Reader.ReadInt64();
                            // A negative position or an unreadable name rejects the whole file.
                            if (pos < 0)
                            {
                                isTokenFileOpened = false;
                                break;
                            }

                            string tokenName = ReadString();
                            if (null == tokenName)
                            {
                                isTokenFileOpened = false;
                                break;
                            }

                            // A repeated token name makes Add throw, which Open's catch reports as
                            // failure.
                            _tokenPositions.Add(tokenName, pos);
                            _tokenNames.Add(tokenName);
                        }
                    }
                }
            }

            return isTokenFileOpened;
        }
        public bool TokenExists(string token)
        {
            return _tokenPositions.ContainsKey(token);
        }
        public bool SeekToToken(string token)
        {
            bool isSeeked = false;
            long pos = -1;


            if (_tokenPositions.TryGetValue(token, out pos))
            {
                if (Reader.BaseStream.Seek(pos, SeekOrigin.Begin) == pos)
                {
                    // Remembers the token's place in table order; IsEndOfSection uses it to find
                    // the next section.
                    _lastAccessedToken = _tokenNames.IndexOf(token);
                    isSeeked = true;
                }
            }
            return isSeeked;
        }

        /// <summary>
        /// Before any successful seek this returns false. Example: A at 19 and B at 120; after
        /// seeking A and reading 101 bytes, the position is 120, so the result is true.
        /// </summary>
        public bool IsEndOfSection()
        {
            bool isEndOfSection = false;

            
            if (-1 < _lastAccessedToken)
            {
                // assume that tokens are stored in the file sequentially by increasing position
                long currentFilePos = Reader.BaseStream.Position;

                long nextTokenPos = -1;

                // The last token's section ends where the table of contents begins.
                if(_lastAccessedToken == _tokenNames.Count - 1)
                {
                    //if last accessed token is the last one, the next "section" starts at the beginning
                    //of the TOC.
                    nextTokenPos = _posTOC;
                }
                else
                {
                    string nextTokenName = _tokenNames[_lastAccessedToken+1];
                    nextTokenPos = _tokenPositions[nextTokenName];
                }

                isEndOfSection = (currentFilePos == nextTokenPos);
            }
            return isEndOfSection;
        }

        /// <summary>
        /// The Int32 prefix counts characters, not bytes. A short read at end of file, a negative
        /// count or any read error gives null.
        /// </summary>
        public string ReadString()
        {
            string theString = null;
            try
            {
                int count = Reader.ReadInt32();
                char[] str = Reader.ReadChars(count);
                if (str.Length == count)
                {
                    theString = new string(str);
                }
            }
            catch { theString = null; }

            return theString;
        }
        /// <summary>
        /// Needs Reader to have been created by Open. Afterwards the table is gone, and a new Open
        /// is needed before further lookups.
        /// </summary>
        public void Close()
        {
            Reader.Close();
            _lastAccessedToken = -1;
            _posTOC = -1;
            _tokenPositions = null;
            _tokenNames = null;
        }

        /// <summary>
        /// Its length sets how many characters ReadTOC reads for the check.
        /// </summary>
        public const string SIGNATURE = "DVTOKENFILE";
        private long _posTOC;
        private Dictionary<string, long> _tokenPositions;
        private List<string> _tokenNames; // tokenNames in the order they are stored in the table of contents
        /// <summary>
        /// -1 means no token has been sought since the last Close or construction.
        /// </summary>
        private int _lastAccessedToken;
    }
}
