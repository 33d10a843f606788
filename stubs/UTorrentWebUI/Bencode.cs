// Stand-in: reads the bencoded .torrent files that the web interface stand-in adds.
using System;
using System.Collections.Generic;
using System.Text;

namespace UTorrentWebUI
{
    /// <summary>
    /// Decodes bencode into long, byte[], List&lt;object&gt; and Dictionary&lt;string, object&gt;, and keeps
    /// where the "info" dictionary stands, since a torrent's hash is the SHA-1 of its bytes.
    /// </summary>
    internal class Bencode
    {
        private readonly byte[] _data;
        private int _pos;

        public int InfoStart { get; private set; }
        public int InfoEnd { get; private set; }

        public Bencode(byte[] data)
        {
            _data = data;
        }

        public object Read()
        {
            byte c = _data[_pos];
            if (c == 'i')
            {
                int end = Array.IndexOf(_data, (byte)'e', _pos);
                // long.Parse also takes leading zeros, a plus sign and surrounding spaces, which
                // bencode forbids in integers.
                long value = long.Parse(Encoding.ASCII.GetString(_data, _pos + 1, end - _pos - 1));
                _pos = end + 1;
                return value;
            }
            if (c == 'l')
            {
                _pos++;
                var list = new List<object>();
                while (_data[_pos] != 'e')
                    list.Add(Read());
                _pos++;
                return list;
            }
            if (c == 'd')
            {
                _pos++;
                var dict = new Dictionary<string, object>();
                while (_data[_pos] != 'e')
                {
                    string key = Encoding.UTF8.GetString((byte[])Read());
                    int start = _pos;
                    dict[key] = Read();
                    if (key == "info")
                    {
                        InfoStart = start;
                        InfoEnd = _pos;
                    }
                }
                _pos++;
                return dict;
            }
            if (c >= '0' && c <= '9')
            {
                int colon = Array.IndexOf(_data, (byte)':', _pos);
                int length = int.Parse(Encoding.ASCII.GetString(_data, _pos, colon - _pos));
                var bytes = new byte[length];
                Array.Copy(_data, colon + 1, bytes, 0, length);
                _pos = colon + 1 + length;
                return bytes;
            }
            throw new FormatException("Not bencode at byte " + _pos);
        }
    }
}
