using System;
using System.IO;
using System.Security.Cryptography;

namespace ValvoTec.FendeVio.Licensing
{
	/// <summary>
	/// Reads an RSA public key in PEM form ("BEGIN PUBLIC KEY", SubjectPublicKeyInfo, or
	/// "BEGIN RSA PUBLIC KEY", PKCS#1) into a provider that can verify signatures. Without a key
	/// there is nothing to verify with, and it throws.
	/// </summary>
	public static class OpenSslKeyReader
	{
		public static RSACryptoServiceProvider GetRsaCrpytoServiceProviderFromPemString(string pem)
		{
			if (string.IsNullOrWhiteSpace(pem))
				throw new CryptographicException("No public key to verify the license token with.");

			var lines = pem.Replace("\r", "").Split('\n');
			var body = "";
			var header = "";
			foreach (var line in lines)
			{
				if (line.StartsWith("-----BEGIN "))
					header = line;
				else if (!line.StartsWith("-----") && line.Trim().Length > 0)
					body += line.Trim();
			}

			var der = Convert.FromBase64String(body);
			using (var reader = new BinaryReader(new MemoryStream(der)))
			{
				if (header.Contains("RSA PUBLIC KEY"))
					return FromRsaPublicKey(reader);

				// SubjectPublicKeyInfo: SEQUENCE { SEQUENCE { algorithm, parameters }, BIT STRING { RSAPublicKey } }
				ReadTag(reader, 0x30);
				var algorithmLength = ReadTag(reader, 0x30);
				reader.ReadBytes(algorithmLength);
				ReadTag(reader, 0x03);
				if (reader.ReadByte() != 0)
					throw new CryptographicException("Unexpected bit string padding in the public key.");
				return FromRsaPublicKey(reader);
			}
		}

		/// <summary>RSAPublicKey: SEQUENCE { INTEGER modulus, INTEGER exponent }.</summary>
		private static RSACryptoServiceProvider FromRsaPublicKey(BinaryReader reader)
		{
			ReadTag(reader, 0x30);
			var parameters = new RSAParameters
			{
				Modulus = ReadInteger(reader),
				Exponent = ReadInteger(reader)
			};
			var rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(parameters);
			return rsa;
		}

		private static byte[] ReadInteger(BinaryReader reader)
		{
			var length = ReadTag(reader, 0x02);
			var bytes = reader.ReadBytes(length);
			// A leading zero only keeps the DER integer positive.
			var start = 0;
			while (start < bytes.Length - 1 && bytes[start] == 0)
				start++;
			var value = new byte[bytes.Length - start];
			Array.Copy(bytes, start, value, 0, value.Length);
			return value;
		}

		/// <summary>Reads a tag that must be the given one, and returns its content length.</summary>
		private static int ReadTag(BinaryReader reader, byte tag)
		{
			if (reader.ReadByte() != tag)
				throw new CryptographicException("The public key is not in the expected format.");
			int length = reader.ReadByte();
			if ((length & 0x80) != 0)
			{
				var count = length & 0x7F;
				length = 0;
				for (var i = 0; i < count; i++)
					length = (length << 8) | reader.ReadByte();
			}
			return length;
		}
	}
}
