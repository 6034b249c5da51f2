/*
 * Packs and unpacks binary socket messages made of an optional cid block, a command header and a
 * serialized body. Serialize writes the body in the format held in the static serializerType.
 * Unpack splits a received buffer into cid, command and raw body. Deserialize later parses that
 * body and switches serializerType to the format it carried, so outgoing messages follow the
 * format last received.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class SocketMsg
{
    private enum SerializerType : byte
    {
        JSON = 0x1,
        MSGPACK = 0x2
    }
    /// <summary>
    /// Shared by all messages; starts as JSON and is overwritten by each Deserialize call that
    /// parses bytes.
    /// </summary>
    private static SerializerType serializerType = SerializerType.JSON;

    private const byte CID_TAG = 0xFF;
    private const int TAG_SIZE = 1;
    private const int CID_SIZE = 2;
    public ushort cid;
    public SocketCmd cmd;
    public object data;
    public SocketMsg(SocketCmd cmd, object data, ushort cid = 0)
    {
        this.cid = cid;
        this.cmd = cmd;
        this.data = data;
    }


    public byte[] Serialize()
    {
        var stream = new System.IO.MemoryStream();
        // The body starts with a one-byte format marker, which Deserialize reads back.
        stream.WriteByte((byte)serializerType);

        Newtonsoft.Json.JsonWriter writer;
        if(serializerType == SerializerType.MSGPACK){
            writer = new Newtonsoft.Msgpack.MessagePackWriter(stream){ WriteDateTimeAsExtended = true };
        } else {
            writer = new JsonTextWriter(new System.IO.StreamWriter(stream)); 
        }

        Newtonsoft.Json.JsonSerializer sz = new Newtonsoft.Json.JsonSerializer();
        sz.Serialize(writer, data);
        writer.Flush();

        int cidLen = 0;
        byte[] cidByte = null;
        // A cid of zero writes no cid block.
        if (cid > 0)
        {
            cidLen = TAG_SIZE + CID_SIZE;
            cidByte = new byte[cidLen];

            cidByte[0] = CID_TAG;
            ushort[] tmp_cid = { cid };
            Buffer.BlockCopy(tmp_cid, 0, cidByte, TAG_SIZE, CID_SIZE);
        }

        // The header is the command followed by a zero count, each a ushort copied in native byte
        // order; e.g. cid 5 and cmd 10 on a little-endian device give FF 05 00 0A 00 00 00, then
        // the body.
        ushort[] tmp_head = { (ushort)cmd, 0};
        var headLen = tmp_head.Length * 2;


        var msgbyte = new byte[cidLen + headLen + stream.Length];

        if (cid > 0)
            Buffer.BlockCopy(cidByte, 0, msgbyte, 0, cidLen); //cid

        Buffer.BlockCopy(tmp_head, 0, msgbyte, cidLen, headLen); //cmd+count

        stream.Seek(0, System.IO.SeekOrigin.Begin);
        stream.Read(msgbyte, cidLen + headLen, (int)stream.Length);

        return msgbyte;

    }

    /// <summary>
    /// 解析协议
    /// </summary>
    /// <returns>The unpack.</returns>
    /// <param name="message">Message.</param>
    public static SocketMsg Unpack(byte[] message)
    {
        int index = 0;
        ushort cid = 0;

        // A first byte of 0xFF is taken as the cid tag; otherwise the header starts at byte 0.
        byte tag = message[0];
        //判断是否存在CID
        if (tag == CID_TAG)
        {
            index = TAG_SIZE + CID_SIZE; //tag=1+cid=2
            ushort[] tmpc = new ushort[1];
            Buffer.BlockCopy(message, TAG_SIZE, tmpc, 0, CID_SIZE);
            cid = tmpc[0];
        }

        ushort[] tmp = new ushort[2];
        int headLen = tmp.Length * 2;
        Buffer.BlockCopy(message, index, tmp, 0, headLen);
        ushort cmd = tmp[0];
        ushort count = tmp[1];

        // Only zero or one 4-byte extra field is accepted, and its content is skipped.
        if (count > 1)
        {
            throw new FormatException();
        }

        int dataLen = count * 4;
        int dataIndex = index + headLen + dataLen;
        int bodylen = message.Length - dataIndex;

        var dest = new byte[bodylen];
        Buffer.BlockCopy(message, dataIndex, dest, 0, bodylen);

        return new SocketMsg((SocketCmd)cmd, dest, cid);
    }

    public T Deserialize<T>()
    {
        // Returns data directly when it is already a T, as for messages built locally.
        if(data is T) return (T)data;

        byte[] dest = (byte[])data;
        System.IO.MemoryStream stream = new System.IO.MemoryStream(dest, 1, dest.Length - 1);

        Newtonsoft.Json.JsonReader reader;
        if(dest[0] == (byte)SerializerType.MSGPACK){
            reader = new Newtonsoft.Msgpack.MessagePackReader(stream);
        }else{
            reader = new JsonTextReader(new System.IO.StreamReader(stream));
        }
       
        Newtonsoft.Json.JsonSerializer sz = new Newtonsoft.Json.JsonSerializer();
        T val = sz.Deserialize<T>(reader);
        serializerType = (SerializerType)dest[0];
        return val;
    }
}
