// Stand-in for Newtonsoft.Msgpack's MessagePackReader (a Json.NET reader that reads MessagePack): see README.md.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using MessagePack;
using Newtonsoft.Json;

namespace Newtonsoft.Msgpack
{
    /// <summary>
    /// Reads MessagePack from a stream as Json.NET tokens, so JsonSerializer.Deserialize works on it; the
    /// package MessagePack decodes each value. A map is an object (keys become property names), binary is
    /// Bytes, the timestamp extension (type -1) a UTC DateTime, any other extension its data as Bytes.
    /// </summary>
    public class MessagePackReader : JsonReader
    {
        readonly Stream stream;
        byte[] data;
        int position;
        // Items still to read in each open map or array: a map's entries count twice, key and value.
        readonly Stack<int> left = new Stack<int>();
        readonly Stack<bool> isMap = new Stack<bool>();

        public MessagePackReader(Stream stream)
        {
            this.stream = stream;
        }

        public override bool Read()
        {
            if (data == null)
            {
                MemoryStream all = new MemoryStream();
                stream.CopyTo(all);
                data = all.ToArray();
            }
            if (left.Count > 0 && left.Peek() == 0)
            {
                left.Pop();
                SetToken(isMap.Pop() ? JsonToken.EndObject : JsonToken.EndArray);
                return true;
            }
            if (left.Count == 0 && position >= data.Length)
            {
                SetToken(JsonToken.None);
                return false;
            }
            try
            {
                var r = new MessagePack.MessagePackReader(new ReadOnlyMemory<byte>(data, position, data.Length - position));
                bool key = false;
                if (left.Count > 0)
                {
                    int n = left.Pop();
                    key = isMap.Peek() && n % 2 == 0;
                    left.Push(n - 1);
                }
                if (key) ReadKey(ref r);
                else ReadValue(ref r);
                position += (int)r.Consumed;
                return true;
            }
            catch (Exception e) when (!(e is JsonReaderException))
            {
                throw new JsonReaderException("Bad MessagePack data at byte " + position + ": " + e.Message, e);
            }
        }

        void ReadKey(ref MessagePack.MessagePackReader r)
        {
            MessagePackType type = r.NextMessagePackType;
            if (type == MessagePackType.Map || type == MessagePackType.Array)
                throw new JsonReaderException("A map key that is a map or array cannot be a property name.");
            if (type == MessagePackType.String)
            {
                SetToken(JsonToken.PropertyName, r.ReadString());
                return;
            }
            object value = Scalar(ref r, type, out _);
            SetToken(JsonToken.PropertyName, Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
        }

        void ReadValue(ref MessagePack.MessagePackReader r)
        {
            MessagePackType type = r.NextMessagePackType;
            if (type == MessagePackType.Map)
            {
                left.Push(r.ReadMapHeader() * 2);
                isMap.Push(true);
                SetToken(JsonToken.StartObject);
            }
            else if (type == MessagePackType.Array)
            {
                left.Push(r.ReadArrayHeader());
                isMap.Push(false);
                SetToken(JsonToken.StartArray);
            }
            else
            {
                object value = Scalar(ref r, type, out JsonToken token);
                SetToken(token, value);
            }
        }

        object Scalar(ref MessagePack.MessagePackReader r, MessagePackType type, out JsonToken token)
        {
            switch (type)
            {
                case MessagePackType.Nil:
                    r.ReadNil();
                    token = JsonToken.Null;
                    return null;
                case MessagePackType.Boolean:
                    token = JsonToken.Boolean;
                    return r.ReadBoolean();
                case MessagePackType.Integer:
                    token = JsonToken.Integer;
                    if (r.NextCode != MessagePackCode.UInt64) return r.ReadInt64();
                    ulong u = r.ReadUInt64();
                    return u <= long.MaxValue ? (object)(long)u : new BigInteger(u);
                case MessagePackType.Float:
                    token = JsonToken.Float;
                    double d = r.ReadDouble();
                    return FloatParseHandling == FloatParseHandling.Decimal ? (object)(decimal)d : d;
                case MessagePackType.String:
                    token = JsonToken.String;
                    return r.ReadString();
                case MessagePackType.Binary:
                    token = JsonToken.Bytes;
                    return r.ReadBytes()?.ToArray();
                case MessagePackType.Extension:
                    ExtensionHeader header = r.ReadExtensionFormatHeader();
                    if (header.TypeCode == ReservedMessagePackExtensionTypeCode.DateTime)
                    {
                        token = JsonToken.Date;
                        return r.ReadDateTime(header);
                    }
                    token = JsonToken.Bytes;
                    return r.ReadRaw(header.Length).ToArray();
                default:
                    throw new JsonReaderException("Unknown MessagePack code " + r.NextCode + ".");
            }
        }

        public override void Close()
        {
            base.Close();
            if (CloseInput) stream.Dispose();
        }
    }
}
