/*
 * Loads an XML file into a tree of XmlNode objects, looks up elements and attributes by name,
 * converts their text to game values, and can write the tree back out. SetStart creates a reader
 * and calls Set, which calls itself once per element. Set gathers children and attributes in
 * temporary arrays and copies them into exact-size arrays when the element ends. Lookups such as
 * e, ev, a and av return the first child or attribute whose name matches. On bad text, the
 * XmlValue converters print the value with the chain of enclosing element names, then rethrow.
 * FindFirstElement and FindNextElement share the node's counter field, so they must be called in
 * that order on one node.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Fenvetia
{
	/// <summary>
	/// Raw text of an element or attribute, plus a back link used only to build error traces; a
	/// default instance, as returned by failed lookups, has both str and parent null.
	/// </summary>
	public struct XmlValue
	{
		public string str;
		public __xmlnode parent;
		/// <summary>
		/// Prints the bad value followed by the path from the document root, built by TraceParent;
		/// when parent is null only the value line is printed.
		/// </summary>
		private void Err()
		{
			string line;
			line = "[the value '" + str + "' is not valid]\n";
			if (parent != null)
				parent.TraceParent(ref line);
			Console.WriteLine(line);
		}
		/// <summary>
		/// Returns the base-2 exponent of the size divided by 8, found by counting trailing zero
		/// bits: "64" gives 64&gt;&gt;3 = 8, which shifts three times before bit 0 is set, so 3;
		/// "8" gives 0; a size under 8 leaves zero and is rejected.
		/// </summary>
		public byte ToTexSize()
		{
			try
			{
				int i = int.Parse(str);
				i >>= 3;

				if (i == 0)
					throw new Exception();

				byte result = 0;

				// Counts trailing zeros only, so a size that is not a power of two reports its
				// lowest set bit: "24" gives 24>>3 = 3, whose bit 0 is already set, so 0.
				while ((i & 1) == 0)
				{
					i >>= 1;
					result++;
				}
				return result;
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}
		}
		/// <summary>
		/// Maps each listed name to its position, 0 through 7, by case-sensitive comparison; any
		/// other text is reported and throws.
		/// </summary>
		public byte ToTexFormat()
		{
			try
			{
				if (string.Compare(str, "GX_TEXFMT_NONE") == 0)
				{
					return 0;
				}
				if (string.Compare(str, "GX_TEXFMT_A3I5") == 0)
				{
					return 1;
				}
				if (string.Compare(str, "GX_TEXFMT_PLTT4") == 0)
				{
					return 2;
				}
				if (string.Compare(str, "GX_TEXFMT_PLTT16") == 0)
				{
					return 3;
				}
				if (string.Compare(str, "GX_TEXFMT_PLTT256") == 0)
				{
					return 4;
				}
				if (string.Compare(str, "GX_TEXFMT_COMP4x4") == 0)
				{
					return 5;
				}
				if (string.Compare(str, "GX_TEXFMT_A5I3") == 0)
				{
					return 6;
				}
				if (string.Compare(str, "GX_TEXFMT_DIRECT") == 0)
				{
					return 7;
				}
                throw new Exception();
            }
			catch (Exception e)
			{
				Err();
				throw e;
			}
		}

        /// <summary>
        /// Reads only whole seconds between the third character and the last 'S': in "PT30S" the
        /// last 'S' is at index 4, so Substring(2, 2) is "30" and the result is 30 seconds; text
        /// with no 'S', or with other units before it, fails and is reported.
        /// </summary>
        public TimeSpan ToTimeSpan()
		{
			try
			{
				int index = str.LastIndexOf('S');
				return new TimeSpan(0, 0, int.Parse(str.Substring(2,index-2)));
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}
		}
        /// <summary>
        /// Extracts three numbers, each starting at the first '-', digit or '.' after the previous
        /// one and ending at the next space, tab, line break or comma, so "1.5, -2 3" gives (1.5,
        /// -2, 3). X and Y must be followed by a separator, while Z may run to the end of the
        /// string. The invariant culture makes '.' the decimal point.
        /// </summary>
        public Vector3 ToVector3()
		{
			Vector3 vec = new Vector3();
			try
			{
				int i = 0;
				int j = str.IndexOfAny("-1234567890.".ToCharArray(), 0);
				i = str.IndexOfAny(" \t\n\r,".ToCharArray(), j);
				vec.X = float.Parse(str.Substring(j,i-j), System.Globalization.CultureInfo.InvariantCulture);


				j = str.IndexOfAny("-1234567890.".ToCharArray(), i);
				i = str.IndexOfAny(" \t\n\r,".ToCharArray(), j);
				vec.Y = float.Parse(str.Substring(j,i-j), System.Globalization.CultureInfo.InvariantCulture);


                j = str.IndexOfAny("-1234567890.".ToCharArray(), i);
				i = str.IndexOfAny(" \t\n\r,\0".ToCharArray(), j);
                if(i == -1)
                {
                    vec.Z = float.Parse(str.Substring(j), System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    vec.Z = float.Parse(str.Substring(j, i - j), System.Globalization.CultureInfo.InvariantCulture);
                }
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}

			return vec;
		}
        public Blend ToBlend()
        {
            if (string.Compare(str, "SourceAlpha") == 0)
                return Blend.SourceAlpha;
            if (string.Compare(str, "One") == 0)
                return Blend.One;
            if (string.Compare(str, "Zero") == 0)
                return Blend.Zero;
            if (string.Compare(str, "InverseSourceAlpha") == 0)
                return Blend.InverseSourceAlpha;

            Err();
            throw new Exception();
        }

		/// <summary>
		/// Builds the value one character at a time, multiplying by 16 before adding each digit,
		/// with 'A'-'F' and 'a'-'f' worth 10 to 15: "1F" gives 1*16 + 15 = 31. It reads its
		/// argument, not the str field, and reports nothing.
		/// </summary>
		public int hexToInt(String str)
		{
			char[] buffer = str.ToCharArray();
			int ret = 0;

			for(int i=0;i<buffer.Length;i++)
			{
				int val = (int)buffer[i];

				if(val > 64 && val < 71)
					val -= 55;
				else if(val > 47 && val < 58)
					val -= 48;
				else if(val > 96 && val < 103)
					val -= 87;

				ret*=16;
				ret+=val;
			}
			return ret;
		}

        /// <summary>
        /// Reads four unsigned integers separated by spaces, tabs, line breaks or commas and scales
        /// each by 8, so "31 0 16 31" gives red 248, green 0, blue 128, alpha 248. Only digits
        /// start a number, so a minus sign is skipped; the first three need a separator after them,
        /// while alpha may end the string.
        /// </summary>
        public Color ToColor()
		{
			try
			{
				int alpha = 0;
				//red
				int i = str.IndexOfAny("1234567890".ToCharArray(), 0);
				int ie = str.IndexOfAny(" \t\n\r,".ToCharArray(), i);
                int red = int.Parse(str.Substring(i, ie - i)) * 8;

				//green
				i = str.IndexOfAny("1234567890".ToCharArray(), ie);
				ie = str.IndexOfAny(" \t\n\r,".ToCharArray(), i);
                int green = int.Parse(str.Substring(i, ie - i)) * 8;

				//blue
				i = str.IndexOfAny("1234567890".ToCharArray(), ie);
				ie = str.IndexOfAny(" \t\n\r,\0".ToCharArray(), i);
                int blue = int.Parse(str.Substring(i, ie - i)) * 8;

				//alpha
				i = str.IndexOfAny("1234567890".ToCharArray(), ie);
				ie = str.IndexOfAny(" \t\n\r,\0".ToCharArray(), i);
				//if its end of the string just put it to end
				if(ie == -1)
					alpha = int.Parse(str.Substring(i)) * 8;
				else
					alpha = int.Parse(str.Substring(i,ie-i)) * 8;

                // The byte casts keep the low 8 bits, so inputs 0 to 31 give 0 to 248 and larger
                // ones wrap, 32 becoming 0.
                return new Color((byte)red, (byte)green, (byte)blue, (byte)alpha);
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}
		}

		public float ToFloat()
		{
			try
			{
				return (float.Parse(str, System.Globalization.CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}
		}

		public int ToInt()
		{
			try
			{
				return int.Parse(str);
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}
		}

		/// <summary>
		/// Scales the number by 32767 / (60 * 2π), about 86.9: "60" gives 60 * 32767 / 376.99 ≈
		/// 5215.1, which truncates to 5215.
		/// </summary>
		public short toSpinSpeed()
		{
			try
			{
				float f = float.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
				f *= 32767.0f; //0x7fff
				f /= 60.0f*(float)Math.PI*2.0f;
                int i = (int)f;//we only want to cut off the times that are for display only

				// The short cast keeps the low 16 bits, so an int above 32767 comes out negative.
				short shorty = (short)i;//to get signage
				return shorty;

			}
			catch (Exception e)
			{
				Err();
				throw e;
			}
		}

		/// <summary>
		/// Bad text is reported and rethrown; a parsed value outside 0-255 throws with a traced
		/// message before the cast could wrap it.
		/// </summary>
		public byte ToByte()
		{
			int i;
			try
			{
				i = int.Parse(str);
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}

			if (i > 255 || i < 0)
			{
				string line;
				line = "[the value '" + str + "' is not in the allowable range 0-255]";
				parent.TraceParent(ref line);
				Console.WriteLine(line);
				throw new Exception();
			}

			return (byte)i;
		}
		/// <summary>
		/// Same pattern as ToByte, but the accepted range is -127 to 127, so -128 is rejected.
		/// </summary>
		public sbyte ToSbyte()
		{
			int i;
			try
			{
				i = int.Parse(str);
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}

			if (i > 127 || i < -127)
			{
				string line;
				line = "[the value '" + str + "' is not in the allowable range -127 - 127]";
				parent.TraceParent(ref line);
				Console.WriteLine(line);
				throw new Exception();
			}

			return (sbyte)i;
		}
		public ushort ToUshort()
		{
			int i;

			try
			{
				i = int.Parse(str);
			}
			catch (Exception e)
			{
				Err();
				throw e;
			}
			
			if (i > 65535 || i < 0)
			{
				string line;
				line = "[the value '" + str + "' is not in the allowable range 0-65535]";
				parent.TraceParent(ref line);
				Console.WriteLine(line);
				throw new Exception();
			}
			
			return (ushort)i;
		}
	}

	/// <summary>
	/// Common base for elements and attributes: a name plus the link to the owning element, which
	/// TraceParent follows up to the root.
	/// </summary>
	public class __xmlnode
	{
		public string name;
		public __xmlnode parent;

		/// <summary>
		/// Prepends this name and ":\n:", then recurses into the parent, so the finished text reads
		/// from the root down to the failing node, with the original message last.
		/// </summary>
		public virtual void TraceParent(ref string inv)
		{
			inv = name + ":\n:" + inv;
			if (parent != null)
				parent.TraceParent(ref inv);
		}
	}

	public class XmlAttr : __xmlnode
	{
		public XmlValue attrValue;
	}

	public class XmlNode : __xmlnode
	{
		/// <summary>
		/// After Set these are exactly num_c and num_a long, and they stay null when the count is
		/// 0, so only loops bounded by num_c and num_a may index them.
		/// </summary>
		public XmlNode[] children;
		public XmlAttr[] attributes;
		public XmlValue value;
		public int num_c;
		public int num_a;
		/// <summary>
		/// Cursor shared by FindFirstElement and FindNextElement; Set resets it to 0.
		/// </summary>
		public int counter;
		/// <summary>
		/// A single static switch for all nodes: when it is false, failed lookups stay silent and
		/// just return their null or empty result.
		/// </summary>
		public static bool ErrorOut;

		/// <summary>
		/// Adds the first attribute, if any, as name=value beside the element name, which tells
		/// same-named siblings apart in the trace.
		/// </summary>
		public override void TraceParent(ref string inv)
		{
			if (num_a > 0)
			{
				inv = name + "(" + attributes[0].name + "=" + attributes[0].attrValue.str +"):\n:" + inv;
			}
			else
			{
				inv = name + ":\n:" + inv;
			}
			if(parent != null)
				parent.TraceParent(ref inv);
		}

		public void Err(string nam)
		{
			if (ErrorOut == true)
			{
				string line;
				line = "[cannot find element or attribute '" + nam + "']";
				TraceParent(ref line);
				Console.WriteLine(line);
			}
		}

		public static void Crash()
		{
			XmlNode node = null;
			int temp = node.num_c;
		}

		public void DebugOut()
		{
			Console.Write("name= " + name + "\nnoc= " + num_c + "\nnoa= " + num_a + "\n");
		}

		public XmlNode e(string elementName)
		{
			for (int i=0; i<num_c; i++)
				if(string.Compare(elementName, children[i].name)==0)
					return children[i];
			Err(elementName);
			return null;
		}

		/// <summary>
		/// Returns the index-th child with that name, counting from 0 and skipping other names:
		/// with children x, y, x, en("x", 1) returns the third child.
		/// </summary>
		public XmlNode en(string elementName,int index)
		{
			int j = 0;

			for (int i=0; i<num_c; i++)
				if(string.Compare(elementName, children[i].name)==0)
					if(j == index)
						return children[i];
					else
						j++;
			Err(elementName);
			return null;
		}

		public XmlNode FindFirstElement(string elementName)
		{
			for (int i=0; i<num_c; i++)
			{
				if(string.Compare(elementName, children[i].name)==0)
				{
					counter = i;
					return children[i];
				}
			}

			Err(elementName);
			return null;
		}

		/// <summary>
		/// Searches only past counter and returns null without reporting, which ends walks such as
		/// FindSpecificElement's; any FindFirstElement call on this node in between restarts the
		/// walk.
		/// </summary>
		public XmlNode FindNextElement(string elementName)
		{
			for (int i=counter+1; i<num_c; i++)
				if(string.Compare(elementName, children[i].name)==0)
				{
					counter = i;
					return children[i];
				}

			return null;
		}

		/// <summary>
		/// A child with no text gives a value whose str is null; a missing child gives a default
		/// value with both str and parent null.
		/// </summary>
		public XmlValue ev(string elementName)
		{
			for (int i=0; i<num_c; i++)
				if(string.Compare(elementName, children[i].name)==0)
					return children[i].value;
			Err(elementName);
			return new XmlValue();
		}

		/// <summary>
		/// Never returns null: a missing attribute yields a placeholder holding a fixed marker
		/// string, so chained calls like a(n).attrValue.ToInt() fail in the converter instead of on
		/// a null reference. The placeholder value has no parent, so its errors print without a
		/// trace.
		/// </summary>
		public XmlAttr a(string name)
		{
			int i;
			for (i=0; i<num_a; i++)
				if(string.Compare(name, attributes[i].name)==0)
					return attributes[i];
			XmlAttr attr = new XmlAttr();
			attr.name = "error i don't exist";
			attr.attrValue.str = "error i don't exist";
			Err(name);
			return attr;
		}

		public XmlValue av(string name)
		{
			for (int i=0; i<num_a; i++)
				if(string.Compare(name, attributes[i].name)==0)
					return attributes[i].attrValue;
			Err(name);
			return new XmlValue();
		}

		public XmlValue v()
		{
			return value;
		}

		/// <summary>
		/// Children lacking the attribute get a null str from av, which never equals a non-null
		/// Value, and av reports each of them when ErrorOut is set. The method moves counter, so it
		/// restarts any walk on this node.
		/// </summary>
		public XmlNode FindSpecificElement(string element, string Attribute, string Value)
		{
			for (XmlNode node = FindFirstElement(element); node != null; node = FindNextElement(element))
			{
				if (string.Compare(node.av(Attribute).str, Value) == 0)
				{
					return node;
				}
			}

			Err(element);
			return null;
		}

		/// <summary>
		/// Indents by indent tabs, writes the attributes in stored order and each child one level
		/// deeper on its own line, then writes the text value just before the end tag, so the text
		/// lands after any children.
		/// </summary>
		public void Save(System.Xml.XmlTextWriter writer,int indent)
		{
			for (int i = 0; i < indent; i++)
				writer.WriteWhitespace("\t");
			writer.WriteStartElement(this.name);
			for (int i=0; i<this.num_a; i++)
			{
				writer.WriteStartAttribute(this.attributes[i].name);
				writer.WriteValue(this.attributes[i].attrValue.str);
				writer.WriteEndAttribute();
			}
			if (num_c > 0)
			{
				writer.WriteWhitespace("\r\n");
				for (int i=0; i<this.num_c; i++)
				{
					children[i].Save(writer,indent+1);
				}
				for (int i = 0; i < indent; i++)
					writer.WriteWhitespace("\t");
			}
			if (value.str != null)
				writer.WriteValue(value.str);
			
			writer.WriteEndElement();
			writer.WriteWhitespace("\r\n");
		}

		/// <summary>
		/// The node itself is not written, only its children at indent 0, matching SetStart, which
		/// stores the document's top-level elements under a synthetic "root" node. A null encoding
		/// makes XmlTextWriter write UTF-8.
		/// </summary>
		public void SaveStart(string filename)
		{
			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(filename, null);
			writer.WriteStartDocument(false);
			writer.WriteWhitespace("\r\n");
			for (int i=0; i<this.num_c; i++)
			{
				children[i].Save(writer,0);
			}
			writer.WriteEndDocument();
			writer.Close();
		}

		/// <summary>
		/// Each nested element is handled by a recursive call that consumes its whole subtree
		/// including its end tag, so the next EndElement seen here is always this node's own.
		/// Children collect in a 255-slot buffer that doubles when full.
		/// </summary>
		public void Set(System.Xml.XmlTextReader reader,bool isRoot)
		{
			counter = 0;
			XmlNode[] tmp = new XmlNode[255];
			XmlAttr[] tmpattr = new XmlAttr[reader.AttributeCount];
			int nOChildren = 0;
			int nOAttr = 0;
			// Captured before MoveToAttribute moves the reader off the element; a self-closing
			// element has no end tag, so reading on would swallow the parent's remaining nodes.
			bool isEmpty = reader.IsEmptyElement;

			if (!isRoot)
			{
				name = reader.Name;
				if (reader.HasAttributes)
				{
					for (int i = 0; i < reader.AttributeCount; i++)
					{
						reader.MoveToAttribute(i);
						tmpattr[nOAttr] = new XmlAttr();
						tmpattr[nOAttr].parent = this;
						tmpattr[nOAttr].name = reader.Name;
						tmpattr[nOAttr].attrValue.parent = tmpattr[nOAttr];
						tmpattr[nOAttr].attrValue.str = reader.Value;
						nOAttr++;
					}
				}
			}
			if (!isEmpty)
			{
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
					case System.Xml.XmlNodeType.Element:
						if (nOChildren == tmp.Length)
							Array.Resize(ref tmp, nOChildren * 2);
						tmp[nOChildren] = new XmlNode();
						tmp[nOChildren].parent = this;
						tmp[nOChildren].Set(reader, false);
						nOChildren++;
						break;
					case System.Xml.XmlNodeType.EndElement:
						//do this so that when leaving the class the place in reader stays
						//consistant
						num_c = nOChildren;
						if (num_c > 0)
						{
							children = new XmlNode[num_c];

							for (int i = 0; i < num_c; i++)
							{
								children[i] = tmp[i];
							}
						}
						num_a = nOAttr;
						if (num_a > 0)
						{
							attributes = new XmlAttr[num_a];

							for (int i = 0; i < num_a; i++)
							{
								attributes[i] = tmpattr[i];
							}
						}

						return;
					// Only Text nodes count, so CDATA and whitespace are ignored; when child
					// elements split the text, each later piece replaces the earlier one.
					case System.Xml.XmlNodeType.Text:
						value.str = reader.Value;
						value.parent = this;
						break;
					case System.Xml.XmlNodeType.Attribute:
						break;
					}
				}
			}
			// Reached for self-closing elements, and for the root once the reader runs out of
			// document.
			num_c = nOChildren;
			if (num_c > 0)
			{
				children = new XmlNode[num_c];

				for (int i = 0; i < num_c; i++)
				{
					children[i] = tmp[i];
				}
			}
			num_a = nOAttr;
			if (num_a > 0)
			{
				attributes = new XmlAttr[num_a];

				for (int i = 0; i < num_a; i++)
				{
					attributes[i] = tmpattr[i];
				}
			}
			return;
		}

		/// <summary>
		/// Turns this node into the synthetic root and fills it with the whole document; any
		/// exception while opening or parsing is printed and returns false.
		/// </summary>
		public bool SetStart(string filename)
		{
			System.Xml.XmlTextReader reader = null;
			try
			{
				name = "root";
				parent = null;
				reader = new System.Xml.XmlTextReader(filename);

				if (reader == null)
				{
					return false;
				}
				// With no resolver, external references such as a DTD are not fetched.
				reader.XmlResolver = null;
				Set(reader, true);
				reader.Close();
			}
			catch (Exception e)
			{
				if (reader != null)
					reader.Close();
				Console.WriteLine("fatal xml error: " + e.Message);
				return false;
			}
			return true;
		}
	}
}
