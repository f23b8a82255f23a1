/*
 * Checks AES and DES round trips with a chosen key and that a null key acts as the default one. It
 * also checks that input which cannot be decrypted comes back unchanged.
 */
using TWS_Context;
using Xunit;

namespace TWS.Tests.TWSContext
{
    public class CCryptingManagerTests
    {
        [Fact]
        public void Aes_RoundTripWithAGivenKey()
        {
            var crypting = new CCryptingManager("a user key");
            var crypted = crypting.CryptAes("Secret text é");

            Assert.NotEqual("Secret text é", crypted);
            // A separate instance with the same key decrypts, so the key, not the instance,
            // decides the result; the é checks that a non-ASCII character survives.
            Assert.Equal("Secret text é", new CCryptingManager("a user key").UncryptAes(crypted));
        }

        [Fact]
        public void Des_RoundTripWithAGivenKey()
        {
            var crypting = new CCryptingManager("a user key");
            var crypted = crypting.CryptDes("Secret text é");

            Assert.NotEqual("Secret text é", crypted);
            Assert.Equal("Secret text é", new CCryptingManager("a user key").UncryptDes(crypted));
        }

        [Fact]
        public void ANullKey_KeepsTheDefaultKey()
        {
            Assert.Equal(new CCryptingManager().CryptAes("text"), new CCryptingManager(null).CryptAes("text"));
            Assert.NotEqual(new CCryptingManager().CryptAes("text"), new CCryptingManager("other").CryptAes("text"));
        }

        [Fact]
        public void UncryptWithAnotherKeyOrNotBase64_GivesTheTextBack()
        {
            var crypted = new CCryptingManager("key one").CryptDes("text");

            // Decrypting with a wrong key gives the ciphertext back, not an error.
            Assert.Equal(crypted, new CCryptingManager("key two").UncryptDes(crypted));
            Assert.Equal("not base64 !", new CCryptingManager("key one").UncryptAes("not base64 !"));
            Assert.Equal("", new CCryptingManager("key one").UncryptAes(""));
        }
    }
}
