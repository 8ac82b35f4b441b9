/*
 * Each byte array is encoded with Networks.LzEncoder and the result decoded with
 * Networks.LzDecoder, and the output must equal the input, for a short string and a long repeating
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

public class NetworksTests
{
	static byte[] RoundTrip(byte[] input)
	{
		var encoder = new Networks.LzEncoder();
		encoder.Reset();
		var coded = new List<byte>();
		// The encoder hands its output through the callback in pieces, and only the first len
		// bytes of each buffer are kept, joined in order of arrival.
		encoder.Encode(input, input.Length, (buff, len) => coded.AddRange(buff.Take(len)));

		var decoder = new Networks.LzDecoder();
		var output = new List<byte>();
		byte[] data = coded.ToArray();
		decoder.Decode(data, 0, data.Length, (buff, off, len) => output.AddRange(buff.Skip(off).Take(len)));
		return output.ToArray();
	}

	[Fact]
	public void LzCodersGiveBackTheBytes()
	{
		byte[] shortBuffer = Encoding.UTF8.GetBytes("create_account");
		Assert.Equal(shortBuffer, RoundTrip(shortBuffer));

		byte[] longBuffer = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("robot battle, robot battle; ", 40)));
		Assert.Equal(longBuffer, RoundTrip(longBuffer));
	}
}
