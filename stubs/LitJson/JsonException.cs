// Stand-in for LitJson's JsonException: thrown on malformed JSON text or a malformed JsonWriter sequence.
using System;

namespace LitJson
{
	public class JsonException : Exception
	{
		public JsonException(string message) : base(message)
		{
		}

		public JsonException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
