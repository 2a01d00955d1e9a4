/*
 * Builds a string of the requested length, each character drawn at random from the 62 ASCII
 * letters and digits; a length of zero gives an empty string.
 */
using System.Linq;

namespace Microsoft.MixedReality.Toolkit {
    public class RandomPlayerNameGenerator
    {
        public string GenerateRandomPlayerName(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

            System.Random random = new System.Random();
            return new string(Enumerable.Repeat(chars, length)
               .Select(s => s[random.Next(s.Length)]).ToArray());
        }
    }
}
