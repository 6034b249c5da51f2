// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types: see README.md.
// Each value is kept XORed with a key, so the plain value is not in memory; it is decrypted on
// every read. ObscuredInt's key can be changed: a value keeps the key it was stored with. A
// default value reads as zero (false).
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        static int cryptoKey = 444444;

        int currentCryptoKey;
        int hiddenValue;

        ObscuredInt(int value)
        {
            currentCryptoKey = cryptoKey;
            hiddenValue = value ^ currentCryptoKey;
        }

        /// <summary>The key for values stored from now on; values already stored keep theirs.</summary>
        public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

        int Value { get { return hiddenValue ^ currentCryptoKey; } }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.Value; }

        public override bool Equals(object obj) { return obj is ObscuredInt other && Value == other.Value; }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
    }

    [Serializable]
    public struct ObscuredFloat
    {
        const int cryptoKey = 230887;

        int hiddenValue;

        ObscuredFloat(float value) { hiddenValue = BitConverter.SingleToInt32Bits(value) ^ cryptoKey; }

        float Value { get { return BitConverter.Int32BitsToSingle(hiddenValue ^ cryptoKey); } }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.Value; }

        public override bool Equals(object obj) { return obj is ObscuredFloat other && Value.Equals(other.Value); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
    }

    [Serializable]
    public struct ObscuredByte
    {
        const byte cryptoKey = 244;

        byte hiddenValue;

        ObscuredByte(byte value) { hiddenValue = (byte)(value ^ cryptoKey); }

        byte Value { get { return (byte)(hiddenValue ^ cryptoKey); } }

        public static implicit operator ObscuredByte(byte value) { return new ObscuredByte(value); }
        public static implicit operator byte(ObscuredByte value) { return value.Value; }

        public override bool Equals(object obj) { return obj is ObscuredByte other && Value == other.Value; }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
    }

    [Serializable]
    public struct ObscuredBool
    {
        const byte cryptoKey = 215;

        byte hiddenValue;

        ObscuredBool(bool value) { hiddenValue = (byte)((value ? 213 : 181) ^ cryptoKey); }

        // Only the code for true reads as true, so a default value (all zero) reads as false.
        bool Value { get { return (hiddenValue ^ cryptoKey) == 213; } }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.Value; }

        public override bool Equals(object obj) { return obj is ObscuredBool other && Value == other.Value; }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
    }

    /// <summary>A class, as string is: a null string stays a null reference. Immutable, so a copied
    /// object (Instantiate) shares it.</summary>
    public sealed class ObscuredString
    {
        const string cryptoKey = "4441";

        readonly char[] hiddenValue;

        ObscuredString(string value) { hiddenValue = Xor(value.ToCharArray()); }

        static char[] Xor(char[] chars)
        {
            for (int i = 0; i < chars.Length; i++) chars[i] = (char)(chars[i] ^ cryptoKey[i % cryptoKey.Length]);
            return chars;
        }

        string Value { get { return new string(Xor((char[])hiddenValue.Clone())); } }

        public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
        public static implicit operator string(ObscuredString value) { return value?.Value; }

        public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
        public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

        public override bool Equals(object obj) { return obj is ObscuredString other && this == other; }
        // As the toolkit's: chosen for a string argument too, so type.Equals("coupon") compares the text.
        public bool Equals(ObscuredString other) { return this == other; }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value; }
    }
}
