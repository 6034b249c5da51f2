// Stand-in for Newtonsoft.Msgpack's MessagePackWriter (a Json.NET writer that writes MessagePack): see README.md.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Newtonsoft.Msgpack
{
    /// <summary>
    /// Writes what a JsonSerializer hands it as MessagePack onto a stream; the package MessagePack encodes
    /// each value. An object or array is kept in a buffer of its own until it ends, since its header holds
    /// its size; then header and body go into the container around it, or to the stream at the top.
    /// </summary>
    public class MessagePackWriter : JsonWriter
    {
        sealed class Container
        {
            public readonly ArrayBufferWriter<byte> body = new ArrayBufferWriter<byte>();
            public readonly bool isMap;
            public int count;
            public Container(bool isMap) { this.isMap = isMap; }
        }

        readonly Stream stream;
        readonly ArrayBufferWriter<byte> top = new ArrayBufferWriter<byte>();
        readonly Stack<Container> open = new Stack<Container>();

        /// <summary>True: a DateTime is the timestamp extension (type -1). False: an ISO 8601 string.</summary>
        public bool WriteDateTimeAsExtended { get; set; }

        public MessagePackWriter(Stream stream)
        {
            this.stream = stream;
        }

        IBufferWriter<byte> Target { get { return open.Count == 0 ? top : open.Peek().body; } }

        /// <summary>Counts one more item in the open array (an object counts its property names).</summary>
        void CountItem()
        {
            if (open.Count > 0 && !open.Peek().isMap) open.Peek().count++;
        }

        MessagePack.MessagePackWriter Next()
        {
            CountItem();
            return new MessagePack.MessagePackWriter(Target);
        }

        /// <summary>Commits what w wrote; a finished top-level value goes out to the stream.</summary>
        void Done(ref MessagePack.MessagePackWriter w)
        {
            w.Flush();
            if (open.Count > 0) return;
            stream.Write(top.WrittenSpan);
            top.Clear();
        }

        public override void WriteStartObject()
        {
            base.WriteStartObject();
            CountItem();
            open.Push(new Container(true));
        }

        public override void WriteStartArray()
        {
            base.WriteStartArray();
            CountItem();
            open.Push(new Container(false));
        }

        protected override void WriteEnd(JsonToken token)
        {
            Container c = open.Pop();
            MessagePack.MessagePackWriter w = new MessagePack.MessagePackWriter(Target);
            if (c.isMap) w.WriteMapHeader(c.count);
            else w.WriteArrayHeader(c.count);
            w.WriteRaw(c.body.WrittenSpan);
            Done(ref w);
        }

        public override void WritePropertyName(string name)
        {
            base.WritePropertyName(name);
            open.Peek().count++;
            MessagePack.MessagePackWriter w = new MessagePack.MessagePackWriter(Target);
            w.Write(name);
            w.Flush();
        }

        public override void WriteNull()
        {
            base.WriteNull();
            var w = Next(); w.WriteNil(); Done(ref w);
        }

        public override void WriteUndefined()
        {
            base.WriteUndefined();
            var w = Next(); w.WriteNil(); Done(ref w);
        }

        /// <summary>Raw JSON (DateTimeConverter writes Unix seconds this way) is parsed and written as its tokens.</summary>
        public override void WriteRawValue(string json)
        {
            WriteToken(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
        }

        public override void WriteValue(string value)
        {
            if (value == null) { WriteNull(); return; }
            base.WriteValue(value);
            var w = Next(); w.Write(value); Done(ref w);
        }

        public override void WriteValue(byte[] value)
        {
            if (value == null) { WriteNull(); return; }
            base.WriteValue(value);
            var w = Next(); w.Write(value); Done(ref w);
        }

        public override void WriteValue(Uri value)
        {
            if (value == null) WriteNull();
            else WriteValue(value.OriginalString);
        }

        public override void WriteValue(bool value) { base.WriteValue(value); var w = Next(); w.Write(value); Done(ref w); }
        public override void WriteValue(long value) { base.WriteValue(value); var w = Next(); w.Write(value); Done(ref w); }
        public override void WriteValue(ulong value) { base.WriteValue(value); var w = Next(); w.Write(value); Done(ref w); }
        public override void WriteValue(int value) { WriteValue((long)value); }
        public override void WriteValue(uint value) { WriteValue((long)value); }
        public override void WriteValue(short value) { WriteValue((long)value); }
        public override void WriteValue(ushort value) { WriteValue((long)value); }
        public override void WriteValue(byte value) { WriteValue((long)value); }
        public override void WriteValue(sbyte value) { WriteValue((long)value); }
        public override void WriteValue(float value) { base.WriteValue(value); var w = Next(); w.Write(value); Done(ref w); }
        public override void WriteValue(double value) { base.WriteValue(value); var w = Next(); w.Write(value); Done(ref w); }
        public override void WriteValue(decimal value) { WriteValue((double)value); }
        public override void WriteValue(char value) { WriteValue(value.ToString()); }
        public override void WriteValue(Guid value) { WriteValue(value.ToString()); }
        public override void WriteValue(TimeSpan value) { WriteValue(value.ToString()); }

        public override void WriteValue(DateTime value)
        {
            if (!WriteDateTimeAsExtended) { WriteValue(value.ToString("o", CultureInfo.InvariantCulture)); return; }
            base.WriteValue(value);
            var w = Next(); w.Write(value); Done(ref w);
        }

        public override void WriteValue(DateTimeOffset value)
        {
            if (WriteDateTimeAsExtended) WriteValue(value.UtcDateTime);
            else WriteValue(value.ToString("o", CultureInfo.InvariantCulture));
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override void Close()
        {
            base.Close();
            if (CloseOutput) stream.Dispose();
        }
    }
}
