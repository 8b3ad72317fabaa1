using System;

namespace IonApi
{
    internal class ByteArrayUtils
    {
        /// <summary>
        /// No bounds check: the caller must ensure startIndex plus needle length is within the
        /// array.
        /// </summary>
        public static bool Compare(byte[] array, byte[] needle, int startIndex)
        {
            int itemsToCompare = needle.Length;

            for (int needleIndex = 0, sourceIndex = startIndex; needleIndex < itemsToCompare; needleIndex++, sourceIndex++)
            {
                if (array[sourceIndex] != needle[needleIndex])
                    return false;
            }

            return true;
        }

        public static int Find(byte[] array, byte[] needle, int startIndex, int sourceLength)
        {
            var needleLength = needle.Length;

            while (sourceLength >= needleLength)
            {
                // find the first byte in array
                var foundAtPosition = Array.IndexOf(array, needle[0], startIndex, sourceLength - needleLength + 1);

                // if not found at all or not enough bytes left to match needle then return -1 not found
                if (foundAtPosition == -1) return -1;

                // for every found match in the source, we check if the whole needle matches
                var index = 0;
                var pos = foundAtPosition;
                for (; index < needleLength; index++)
                {
                    if (array[pos] != needle[index])
                        break;
                    pos++;
                }

                // if needle length bytes found return the position where the needle was found
                if (index == needleLength) return foundAtPosition;

                // update the start position
                sourceLength -= (foundAtPosition - startIndex) + 1;
                startIndex = foundAtPosition + 1;
            }
            return -1;
        }
    }
}
