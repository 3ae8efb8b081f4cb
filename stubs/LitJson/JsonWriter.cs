// Stand-in for LitJson's JsonWriter: writes compact JSON (invariant culture, non-ASCII as \uXXXX) and
// throws JsonException on a malformed sequence, as LitJson does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LitJson
{
	public class JsonWriter
	{
		private class Context
		{
			public bool InArray;
			public bool InObject;
			public bool ExpectingValue;
			public int Count;
		}

		private readonly StringBuilder builder;
		private readonly TextWriter writer;
		private Stack<Context> stack;
		private Context context;
		private bool done;

		public JsonWriter()
		{
			builder = new StringBuilder();
			writer = new StringWriter(builder, CultureInfo.InvariantCulture);
			Reset();
		}

		// Forgets the nesting state and empties the text.
		public void Reset()
		{
			stack = new Stack<Context>();
			context = new Context();
			stack.Push(context);
			done = false;
			builder.Clear();
		}

		// The text written so far.
		public override string ToString()
		{
			return builder.ToString();
		}

		public void WriteObjectStart()
		{
			BeforeValue();
			writer.Write('{');
			context = new Context { InObject = true };
			stack.Push(context);
		}

		public void WriteObjectEnd()
		{
			if (!context.InObject || context.ExpectingValue)
			{
				throw new JsonException("Can't close an object here");
			}
			writer.Write('}');
			CloseContext();
		}

		public void WriteArrayStart()
		{
			BeforeValue();
			writer.Write('[');
			context = new Context { InArray = true };
			stack.Push(context);
		}

		public void WriteArrayEnd()
		{
			if (!context.InArray)
			{
				throw new JsonException("Can't close an array here");
			}
			writer.Write(']');
			CloseContext();
		}

		public void WritePropertyName(string propertyName)
		{
			if (!context.InObject || context.ExpectingValue)
			{
				throw new JsonException("Can't add a property here");
			}
			if (propertyName == null)
			{
				throw new JsonException("A property name can't be null");
			}
			if (context.Count++ > 0)
			{
				writer.Write(',');
			}
			PutString(propertyName);
			writer.Write(':');
			context.ExpectingValue = true;
		}

		public void Write(bool value)
		{
			Put(value ? "true" : "false");
		}

		public void Write(int value)
		{
			Put(value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(long value)
		{
			Put(value.ToString(CultureInfo.InvariantCulture));
		}

		// Round-trip format, always with a decimal point or exponent so it reads back as a double.
		public void Write(double value)
		{
			string text = value.ToString("R", CultureInfo.InvariantCulture);
			if (double.IsFinite(value) && text.IndexOf('.') < 0 && text.IndexOf('E') < 0)
			{
				text += ".0";
			}
			Put(text);
		}

		// A null string is written as JSON null.
		public void Write(string value)
		{
			BeforeValue();
			if (value == null)
			{
				writer.Write("null");
			}
			else
			{
				PutString(value);
			}
			AfterValue();
		}

		private void Put(string literal)
		{
			BeforeValue();
			writer.Write(literal);
			AfterValue();
		}

		private void BeforeValue()
		{
			if (done)
			{
				throw new JsonException("A complete JSON symbol has already been written");
			}
			if (context.InObject)
			{
				if (!context.ExpectingValue)
				{
					throw new JsonException("Can't add a value here");
				}
				context.ExpectingValue = false;
			}
			else if (context.InArray && context.Count++ > 0)
			{
				writer.Write(',');
			}
		}

		private void AfterValue()
		{
			if (stack.Count == 1)
			{
				done = true;
			}
		}

		private void CloseContext()
		{
			stack.Pop();
			context = stack.Peek();
			AfterValue();
		}

		private void PutString(string str)
		{
			writer.Write('"');
			foreach (char c in str)
			{
				switch (c)
				{
					case '"': writer.Write("\\\""); break;
					case '\\': writer.Write("\\\\"); break;
					case '\n': writer.Write("\\n"); break;
					case '\r': writer.Write("\\r"); break;
					case '\t': writer.Write("\\t"); break;
					case '\b': writer.Write("\\b"); break;
					case '\f': writer.Write("\\f"); break;
					default:
						if (c >= 32 && c <= 126)
						{
							writer.Write(c);
						}
						else
						{
							writer.Write("\\u" + ((int)c).ToString("X4", CultureInfo.InvariantCulture));
						}
						break;
				}
			}
			writer.Write('"');
		}
	}
}
