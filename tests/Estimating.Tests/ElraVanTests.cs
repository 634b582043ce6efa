/*
 * Checks that Crypto, keyed by a phrase, round-trips text: the encrypted form differs from the
 * input, and decrypting it gives the text back, including a long multi-block string and accented
 * letters.
 */
using ElraVan;
using Xunit;

namespace Estimating.Tests;

public class ElraVanTests
{
    [Fact]
    public void EncryptThenDecryptGivesBackTheText()
    {
        var crypto = new Crypto { KeyPhrase = "phrase" };
        var text = "0001234~password~2026-12-13 10:00:00Z and some more text to span blocks";

        var sealedText = crypto.Encrypt(text);

        Assert.NotEqual(text, sealedText);
        Assert.Equal(text, crypto.Decrypt(sealedText));
    }

    [Fact]
    public void EncryptThenDecryptKeepsAccentedLetters()
    {
        var crypto = new Crypto { KeyPhrase = "phrase" };
        var text = "Vitrerie Côté, Zürich";

        Assert.Equal(text, crypto.Decrypt(crypto.Encrypt(text)));
    }
}
