/*
 * XORs each byte of the buffer in place with a repeating key; applying it twice restores the
 * input.
 */
namespace Comms
{
  public class Encryption
  {
    public static void Encrypt(byte[] aData)
    {
      char[] key = "REPLACE_WITH_KEY".ToCharArray();

      int keyIndex = 0;
      for (int i = 0; i < aData.Length; i++)
      {
        if (keyIndex >= key.Length)
        {
          keyIndex = 0;
        }
        aData[i] ^= (byte)key[keyIndex++];
      }
    }
  }
}
