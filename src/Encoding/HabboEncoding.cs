namespace ALTEVEX.Encoding
{
    /// <summary>
    /// The client protocol's number formats: B64 (fixed width, 6 bits a char from 64) for lengths
    /// and headers, and VL64 (variable length, sign and length in the first char) for numbers.
    /// </summary>
    class HabboEncoding
    {
        internal string encodeVL64(int Value)
        {
            char[] Chars = new char[6];
            int Count = 1;
            int Negative = Value < 0 ? 4 : 0;
            Value = System.Math.Abs(Value);
            Chars[0] = (char)(64 + (Value & 3));
            for (Value >>= 2; Value != 0; Value >>= 6)
            {
                Chars[Count++] = (char)(64 + (Value & 63));
            }
            Chars[0] = (char)(Chars[0] | Count << 3 | Negative);
            return new string(Chars, 0, Count);
        }

        /// <summary>
        /// Reads the VL64 number at the start of Data; its length is encodeVL64(result).Length.
        /// </summary>
        internal int decodeVL64(string Data)
        {
            int Count = (Data[0] >> 3) & 7;
            int Value = Data[0] & 3;
            for (int i = 1, Shift = 2; i < Count; i++, Shift += 6)
            {
                Value |= (Data[i] & 63) << Shift;
            }
            return (Data[0] & 4) == 4 ? -Value : Value;
        }

        internal int decodeB64(string Data)
        {
            int Value = 0;
            for (int i = 0; i < Data.Length; i++)
            {
                Value = (Value << 6) | (Data[i] - 64);
            }
            return Value;
        }
    }
}
