using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Schema registry of message layouts. Call Init after m_ProtocolList is filled; both Find
/// overloads return null until then.
/// </summary>
public class Protocol : ScriptableObject
{
	[System.Serializable]
	public class _VALUE
	{
		public float fv;
		public int iv;
		public uint uv;
		public int[] iv_array;
		public int[] arr;
		public byte[] barr;
		public long iv64;
		public bool bv;
		public string sv;
	};

	[System.Serializable]
	public class _ELEMENT
	{
		public enum _TYPE
		{
			_BOOL = 0,
			_INT4,
			_INT32,
			_UINT32,
			_INT64,
			_FLOAT16,
			_FLOAT,
			_STRING,
			_INT32_2D,
			_INT32_ARRAY,
			_BINARY_ARRAY,
			_FIXED4,
			_FIXED8,
			_FIXED16,
		};
		public _TYPE type;
		public string id;
		public int version;
		/// <summary>
		/// Zero means never deprecated; otherwise the field is dropped for versions at or above
		/// this value.
		/// </summary>
		public int deprecated;
		/// <summary>
		/// value[0] is the default written for unset fields and returned for fields skipped on
		/// read, so it must hold an entry.
		/// </summary>
		public _VALUE[] value;
	};

	[System.Serializable]
	public class _PROTOCOL
	{
		public int code;
		public string code_text;
		public _ELEMENT[] element;
	};

	/// <summary>
	/// social_login_result "type": the platform logged in with. Types 0 and 1 are the game
	/// services' sign-ins, which GameManager answers with a reconnect.
	/// </summary>
	public enum SOCIAL_TYPE
	{
		facebook = 3,
	}

	/// <summary>
	/// social_login_result "result" for Facebook: 0 asks before switching account, success and
	/// duplication (the id was linked before) both complete the login.
	/// </summary>
	public enum SOCIAL_LOGIN
	{
		success = 1,
		duplication = 2,
	}

	/// <summary>
	/// create_popup "type" up to 2, kept as GameMain.m_UpdateType: 0 no update, then an offered and
	/// a forced update.
	/// </summary>
	public enum ResultCode
	{
		update_normal = 1,
		update_force = 2,
	}

	int m_MaxVersion = 0;
	Dictionary<string, _PROTOCOL> m_Protocol = new Dictionary<string, _PROTOCOL>();
	Dictionary<int, _PROTOCOL> m_ProtocolBycode = new Dictionary<int, _PROTOCOL>();
	public List<_PROTOCOL> m_ProtocolList = new List<_PROTOCOL>();
	
	public int MaxVersion
	{
		get { return m_MaxVersion; }
	}
	

	public void Init()
	{
		m_Protocol.Clear();
		m_ProtocolBycode.Clear();
		m_MaxVersion = 0;

		for (int i = 0; i < m_ProtocolList.Count; i++)
		{
			for (int j = 0; j < m_ProtocolList[i].element.Length; j++)
			{
				if (m_MaxVersion < m_ProtocolList[i].element[j].version)
					m_MaxVersion = m_ProtocolList[i].element[j].version;
			}

			_PROTOCOL p = m_ProtocolList[i];
			// On a duplicate code or code_text the later list entry replaces the earlier one.
			m_ProtocolBycode[m_ProtocolList[i].code] = p;
			m_Protocol[m_ProtocolList[i].code_text] = p;
		}
	}

	public _PROTOCOL Find(string id)
	{
		_PROTOCOL result;
		if (m_Protocol.TryGetValue(id, out result))
		{
			return result;
		}
		return null;
	}

	public _PROTOCOL Find(int code)
	{
		_PROTOCOL result;

		if (m_ProtocolBycode.TryGetValue(code, out result))
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Returns null for an unknown id.
	/// </summary>
	public WriteStream CreateStream(string id)
	{
		_PROTOCOL p = Find(id);

		if (p == null)
		{
			return null;
		}

		WriteStream w = new WriteStream();
		w.Set(p.element, p.code);

		return w;
	}
	
	class Stream
	{
		List<byte> m_List = new List<byte>();

		public Stream()
		{

		}

		/// <summary>
		/// Signed ints are zigzag coded; the uint overload writes a plain varint.
		/// </summary>
		public void Append(int iv)
		{
			AppendZigZag(iv);
		}

		public void Append(uint iv)
		{
			AppendZigZag((ulong)iv);
		}

		/// <summary>
		/// Four raw bytes in platform byte order; the reader uses ToSingle the same way.
		/// </summary>
		public void Append(float fv)
		{
			Append(System.BitConverter.GetBytes(fv));
		}

		public void AppendZigZag(long iv)
		{
			// Zigzag keeps small magnitudes short: 0->0, -1->1, 1->2, -3->5.
			AppendZigZag((ulong)((iv < 0) ? (-(iv + 1) * 2 + 1) : (iv * 2)));
		}

		/// <summary>
		/// Base-128 varint, low 7 bits first, top bit set while more bytes follow: 300 -&gt; 0xAC
		/// 0x02. Zero still writes one byte.
		/// </summary>
		public void AppendZigZag(ulong val)
		{
			do {
				Append((byte)((val & 0x7F) | ((val >= 0x80) ? 0x80UL : 0UL)));
				val >>= 7;
			} while (val != 0);
		}

		public void Append(byte[] codes)
		{
			m_List.AddRange(codes);
		}

		public void Append(byte code)
		{
			m_List.Add(code);
		}

		public byte[] ToBytes()
		{
			return m_List.ToArray();
		}
	}

	public class WriteStream
	{
		_ELEMENT[] m_Element = null;
		_VALUE[] m_Value = null;
		int m_Code = 0;

		public WriteStream()
		{
		}  

		/// <summary>
		/// Every slot starts null so unwritten fields fall back to their default in MakeStream.
		/// </summary>
		public void Set(_ELEMENT[] element, int code)
		{
			m_Element = element;
			m_Code = code;

			m_Value = new _VALUE[element.Length];
			for (int i = 0; i < element.Length; i++)
			{
				m_Value[i] = null;
			}
		}

		/// <summary>
		/// An unknown id is ignored, because SetValue skips index -1.
		/// </summary>
		public void Write(string id, bool bv)
		{
			_VALUE v = new _VALUE();
			v.bv = bv;
			SetValue(Find(id), v);
		}

		public void Write(string id, int iv)
		{
			_VALUE v = new _VALUE();
			v.iv = iv;
			v.uv = (uint)iv;
			SetValue(Find(id), v);
		}

		public void Write(string id, float fv)
		{
			_VALUE v = new _VALUE();
			v.fv = fv;
			SetValue(Find(id), v);
		}

		public void Write(string id, string sv)
		{
			_VALUE v = new _VALUE();
			v.sv = sv;
			SetValue(Find(id), v);
		}

		/// <summary>
		/// Copies the array so later caller edits don't change the message; a null array throws.
		/// </summary>
		public void Write(string id, int[] iarr)
		{
			_VALUE v = new _VALUE();
			v.iv_array = new int[iarr.Length];
			for (int i = 0; i < iarr.Length; i++)
			{
				v.iv_array[i] = iarr[i];
			}
			SetValue(Find(id), v);
		}

		/// <summary>
		/// Output is a varint body length, excluding itself, then the body: varint code and each
		/// field active for ver, in schema order.
		/// </summary>
		public byte[] MakeStream(int ver)
		{
			int shift = 0;
			byte incode = 0;
			Stream buff = new Stream();

			buff.Append((uint)m_Code);
			for (int i = 0; i < m_Element.Length; i++)
			{
				_ELEMENT e = m_Element[i];

				if (ver < e.version || (e.deprecated != 0 && ver >= e.deprecated))
				{
					continue;
				}

				_VALUE v = (m_Value[i] != null) ? m_Value[i] : e.value[0]; // default value
				// BOOL (1 bit) and INT4 (4 bits) share a byte filled from the low bit. Any other
				// type counts as 8 bits, so a pending flag byte is always flushed before it.
				// Example: bool, bool, int4 use bits 0-5; another int4 (6+4 > 8) starts a new
				// byte.
				if (shift > 0)
				{
					if (shift + ((e.type == _ELEMENT._TYPE._BOOL) ? 1 : ((e.type == _ELEMENT._TYPE._INT4) ? 4 : 8)) > 8)
					{
						buff.Append(incode);
						incode = 0;
						shift = 0;
					}
				}

				switch (e.type)
				{
					case _ELEMENT._TYPE._BOOL:
						incode |= (byte)((((v.bv) ? 1 : 0) << shift));
						shift++;
						break;
					case _ELEMENT._TYPE._INT4:
						// Only the low 4 bits are kept: 17 is sent as 1.
						incode |= (byte)((v.iv & 0xF) << shift);
						shift += 4;
						break;
					case _ELEMENT._TYPE._INT32:
					case _ELEMENT._TYPE._UINT32:
						if (e.type == _ELEMENT._TYPE._INT32)
						{
							buff.Append(v.iv);
						}
						else
						{
							buff.Append(v.uv);
						}

						break;
					case _ELEMENT._TYPE._INT32_2D:
						break;
					case _ELEMENT._TYPE._INT32_ARRAY:
						// A null array goes out as count 0 and reads back as an empty array.
						if (v == null || v.iv_array == null)
						{
							buff.Append((uint)0);
						}
						else
						{
							buff.Append((uint)v.iv_array.Length);
							for (int j = 0; j < v.iv_array.Length; j++)
							{
								buff.Append(v.iv_array[j]);
							}
						}
						break;
					case _ELEMENT._TYPE._INT64:
						buff.AppendZigZag(v.iv64);
						break;
					case _ELEMENT._TYPE._FLOAT16:
						break;
					case _ELEMENT._TYPE._FLOAT:
						buff.Append(v.fv);
						break;
					case _ELEMENT._TYPE._FIXED4:
						// Scaled and truncated toward zero: 1.3 * 16 = 20.8 -> 20, which decodes
						// as 1.25. The scaled value must fit in an int, so |fv| < 32768 for
						// FIXED16.
						buff.Append((int)(v.fv * 16f));
						break;
					case _ELEMENT._TYPE._FIXED8:
						buff.Append((int)(v.fv * 256f));
						break;
					case _ELEMENT._TYPE._FIXED16:
						buff.Append((int)(v.fv * 65536f));
						break;
					case _ELEMENT._TYPE._BINARY_ARRAY:
						buff.Append((uint)v.barr.Length);
						buff.Append(v.barr);
						break;
					case _ELEMENT._TYPE._STRING:
						// Null-terminated UTF-8, so sv must be non-null and free of '\0', or the
						// reader stops at it.
						buff.Append(System.Text.Encoding.UTF8.GetBytes(v.sv));
						buff.Append((byte)0);
						break;
				};
			}
			if (shift > 0)
			{
				buff.Append(incode);
			}
			byte[] defbuf = buff.ToBytes();
			Stream strm = new Stream();
			strm.Append((uint)defbuf.Length);
			strm.Append(defbuf);

			return strm.ToBytes();
		}

		private void SetValue(int idx, _VALUE value)
		{
			if (idx != -1)
			{
				m_Value[idx] = value;
			}
		}

		private int Find(string id)
		{
			for (int i = 0; i < m_Element.Length; i++)
			{
				if (m_Element[i].id.Equals(id))
				{
					return i;
				}
			}
			return -1;
		}
	}

	public class ReadStream
	{
		_ELEMENT[] m_Element;
		_VALUE[] m_Value;

		_PROTOCOL	m_Protocol;

		public ReadStream()
		{

		}


		/// <summary>
		/// Whole frame size with prefix: a 5-byte body gives 1 + 5 = 6. Returns 0 while the prefix
		/// is incomplete; it doesn't check that the body has arrived.
		/// </summary>
		public static int GetSize(byte[] data, int off, int len)
		{
			ulong val;
			int ioff = ReadZigZag(data, off, len, out val);
			if (ioff == 0)
			{
				return 0;
			}
			return (int)val + ioff;
		}

		public int GetID()
		{
			return (m_Protocol != null) ? m_Protocol.code : 0;
		}

		public bool GetBool(string id)
		{
			int idx = Find(id);
			return m_Value[idx].bv;
		}
		
		public byte[] GetBytes(string id)
		{
			int idx = Find(id);
			return m_Value[idx].barr;
		}
		
		public int GetInt(string id)
		{
			int idx = Find(id);
			return m_Value[idx].iv;
		}
		
		public int[] GetIntArray(string id)
		{
			int idx = Find(id);
			return m_Value[idx].iv_array;
		}
		
		public long GetInt64(string id)
		{
			int idx = Find(id);
			return m_Value[idx].iv64;
		}
		
		public float GetFloat(string id)
		{
			int idx = Find(id);
			return m_Value[idx].fv;
		}

		public string GetString(string id)
		{
			int idx = Find(id);
			return m_Value[idx].sv;
		}

		/// <summary>
		/// Returns the offset just past the consumed bytes, or 0 on any failure, including an
		/// unknown code.
		/// </summary>
		public int Open(byte[] data, int off, int len, Protocol protocol, int ver)
		{
			int shift = 0;
			int end = off + len;
			ulong ilen;

			int ioff = ReadZigZag(data, off, len, out ilen);
			if (ioff == 0)
			{
				return 0;
			}
			off += ioff;

			ioff = ReadZigZag(data, off, end - off, out ilen);
			off += ioff;
			_PROTOCOL p = protocol.Find((int)ilen);
			if (p == null)
			{
				return 0;
			}

			m_Protocol = p;
			m_Element = p.element;
			m_Value = new _VALUE[m_Element.Length];
			for (int i = 0; i < m_Element.Length; i++)
			{
				_ELEMENT e = m_Element[i];

				// Mirrors the writer's version filter; a skipped field gets the schema default
				// object itself.
				if (ver < e.version || (e.deprecated != 0 && ver >= e.deprecated))
				{
					m_Value[i] = e.value[0];
					continue;
				}

				m_Value[i] = new _VALUE();
				// The writer flushes its flag byte before any other type, so a later flag opens a new byte.
				if (e.type != _ELEMENT._TYPE._BOOL && e.type != _ELEMENT._TYPE._INT4)
				{
					shift = 0;
				}
				switch (e.type)
				{
					case _ELEMENT._TYPE._BOOL:
						if ((shift & 7) == 0)
						{
							if (off >= end)
							{
								return 0;
							}
							// shift becomes the absolute bit index of the new flag byte, so
							// data[shift / 8] reads it while off moves past it.
							shift = off++ * 8;
						}
						m_Value[i].bv = ((data[shift / 8] & (1 << (shift & 7))) != 0) ? true : false;
						shift++;
						break;
					case _ELEMENT._TYPE._INT4:
						// A nibble that would cross the byte boundary opens a new flag byte.
						if ((shift & 7) == 0 || (shift & 7) + 4 > 8)
						{
							if (off >= end)
							{
								return 0;
							}
							shift = off++ * 8;
						}
						m_Value[i].iv = (data[shift / 8] >> (shift & 7)) & 0xF;
						shift += 4;
						break;
					case _ELEMENT._TYPE._INT32:
					case _ELEMENT._TYPE._UINT32:
					{
						ioff = ReadZigZag(data, off, end - off, out ilen);
						if (ioff == 0)
						{
							return 0;
						}

						if (e.type == _ELEMENT._TYPE._INT32)
						{
							// Zigzag decode: 5 -> -3, 4 -> 2.
							m_Value[i].iv = ((ilen & 1) == 0) ? (int)(ilen >> 1) : -(int)((ilen + 1) >> 1);
						}
						else
						{
							m_Value[i].uv = (uint)ilen;
						}
						off += ioff;
					}
						break;
					case _ELEMENT._TYPE._INT32_ARRAY:
					{
						int total = 0;
						total = ReadZigZag(data, off, end - off, out ilen);
						// Each element needs at least one byte, so a count above the bytes left is
						// rejected before allocating.
						if (total == 0 || ilen > (ulong)(end - off - total))
						{
							return 0;
						}
						int size = (int)ilen;
						m_Value[i].iv_array = new int[size];
						for (int j = 0; j < size; j++)
						{
							int eoff = ReadZigZag(data, off + total, end - off - total, out ilen);
							if (eoff == 0)
							{
								return 0;
							}
							total += eoff;
							m_Value[i].iv_array[j] = ((ilen & 1) == 0) ? (int)(ilen >> 1) : -(int)((ilen + 1) >> 1);
						}

						off += total;
					}
						break;
					case _ELEMENT._TYPE._INT32_2D:
						break;
					case _ELEMENT._TYPE._INT64:
						ioff = ReadZigZag(data, off, end - off, out ilen);
						if (ioff == 0)
						{
							return 0;
						}
						m_Value[i].iv64 = (long)(((ilen & 1) == 0) ? (ilen >> 1) : (ulong)(-(long)((ilen + 1) >> 1)));
						off += ioff;
						break;
					case _ELEMENT._TYPE._FLOAT16:
						return 0;
					case _ELEMENT._TYPE._FLOAT:
						if (off + 4 > end)
						{
							return 0;
						}
						
						m_Value[i].fv = System.BitConverter.ToSingle(data, off);
						
						off += 4;
						break;
					case _ELEMENT._TYPE._FIXED4:
					case _ELEMENT._TYPE._FIXED8:
					case _ELEMENT._TYPE._FIXED16:
					{
						ulong getval;
						ioff = ReadZigZag(data, off, end - off, out getval);
						if (ioff == 0)
						{
							return 0;
						}

						long val = (long)(((getval & 1) == 0) ? (getval >> 1) : (ulong)(-(long)((getval + 1) >> 1)));

						if (e.type == _ELEMENT._TYPE._FIXED4)
						{
							m_Value[i].fv = ((float)val) / 16f;
						}
						else if (e.type == _ELEMENT._TYPE._FIXED8)
						{
							m_Value[i].fv = ((float)val) / 256f;
						}
						else if (e.type == _ELEMENT._TYPE._FIXED16)
						{
							m_Value[i].fv = ((float)val) / 65536f;
						}

						off += ioff;
					}
						break;
					case _ELEMENT._TYPE._BINARY_ARRAY:
					{
						ulong size;

						int toff = ReadZigZag(data, off, end - off, out size);
						if (toff == 0 || size > (ulong)(end - off - toff))
						{
							return 0;
						}
						byte[] buf = new byte[size];
						for (int j = 0; j < (int)size; j++)
						{
							buf[j] = data[off + toff + j];
						}

						m_Value[i].barr = buf;
						off += toff + (int)size;
					}
						break;
					case _ELEMENT._TYPE._STRING:
					{
						int size = 0;
						// Scans for the terminator inside [off, end); none fails, and off ends
						// just past it.
						while (true)
						{
							if (off + size >= end)
							{
								return 0;
							}
							if (data[off + size] == 0)
							{
								break;
							}
							size++;
						}
						
						m_Value[i].sv = System.Text.Encoding.UTF8.GetString(data, off, size);
						off += size + 1;
					}
						break;
				};

			}

			return off;
			// return offset 0 : fail

		}

		/// <summary>
		/// Returns -1 for an unknown id, so the getters then throw IndexOutOfRangeException; they
		/// also need a successful Open.
		/// </summary>
		private int Find(string id)
		{
			for (int i = 0; i < m_Element.Length; i++)
			{
				if (m_Element[i].id.Equals(id))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Plain varint decoder; returns bytes consumed, or 0 if the data ends inside the number.
		/// </summary>
		private static int ReadZigZag(byte[] data, int off, int len, out ulong outval)
		{
			ulong val = 0;
			byte b;
			int toff = 0;
			
			do {
				if (toff >= len)
				{
					outval = 0;
					return 0;
				}

				b = data[toff + off];
				
				val |= ((ulong)(b & 0x7F) << (toff * 7));
				++toff;
			} while ((b & 0x80) != 0);
			
			outval = val;
			return toff;
		}

		private static int ReadZigZag(byte[] data, int off, int len, out long outval)
		{
			ulong val;
			int ioff = ReadZigZag(data, off, len, out val);
			outval = (long)(((val & 1) == 0) ? (val >> 1) : (ulong)(-(long)((val + 1) >> 1)));
			return ioff;
		}


		public string ToString()
		{
			string str = string.Empty;
		    for (int i = 0; i < m_Element.Length; i++)
		    {
		    	str += (i == 0 ? string.Empty : ",") + m_Element[i].id + "=";
		        switch (m_Element[i].type)
		        {
		        	case _ELEMENT._TYPE._BOOL:
		            	str += m_Value[i].bv.ToString();
		            	break;
		            case _ELEMENT._TYPE._INT4:
		            case _ELEMENT._TYPE._INT32:
		            	str += m_Value[i].iv.ToString();
		            	break;
		            case _ELEMENT._TYPE._UINT32:
		            	str += m_Value[i].uv.ToString();
		            	break;
		            case _ELEMENT._TYPE._INT32_ARRAY:
		            	str += "[";
		            	for (int idx = 0; idx < m_Value[i].iv_array.Length; idx++)
		            	{
		            		if (idx != 0) str += " ";
		           			str += m_Value[i].iv_array[idx].ToString();
		            	}
		            	str += "]";
		            	break;
		            case _ELEMENT._TYPE._INT32_2D:
		            	break;
		            case _ELEMENT._TYPE._INT64:
		            	str += m_Value[i].iv64.ToString();
		            	break;
		            case _ELEMENT._TYPE._FLOAT:
		            case _ELEMENT._TYPE._FIXED4:
		            case _ELEMENT._TYPE._FIXED8:
		            case _ELEMENT._TYPE._FIXED16:
		            	str += m_Value[i].fv.ToString();
		            	break;
		            case _ELEMENT._TYPE._BINARY_ARRAY:
		            	break;
		            case _ELEMENT._TYPE._STRING:
		           		str += m_Value[i].sv;
		            	break;
		        }
		    }
		    return str;
		}
	}

}
