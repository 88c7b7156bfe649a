/*
 * Frames and parses protocol messages. A message holds a command and either a writer being filled
 * or a fixed payload; write sends a 5-byte header and the payload, and read rebuilds one frame
 * from a stream. myReader and myWriter encode big-endian integers and length-prefixed modified
 * UTF-8 strings. Cmd numbers the commands, and IMessageHandler receives the connection's events.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// One protocol message: a command and its payload. Written messages fill a writer; received
/// ones are read through a reader over the payload.
/// </summary>
public class Message
{
    public sbyte command;
    private myWriter dos;
    private myReader dis;
    private byte[] data;

    public Message(int command)
    {
        // The cast keeps the low byte: 200 becomes -56.
        this.command = (sbyte)command;
        dos = new myWriter();
    }

    /// <summary>A message whose payload is already known: one received, or one queued for sending.</summary>
    public Message(sbyte command, byte[] data)
    {
        this.command = command;
        this.data = data;
    }

    public myWriter writer() { return dos; }
    public myReader reader() { return dis ?? (dis = new myReader(data)); }
    /// <summary>
    /// A fixed payload wins; otherwise the writer's bytes are copied now, so later writes are not
    /// in the array.
    /// </summary>
    public byte[] getData() { return data ?? dos.getData(); }

    /// <summary>Writes the frame: the command, the payload length (big-endian int), the payload.</summary>
    public void write(Stream stream)
    {
        byte[] payload = getData();
        myWriter header = new myWriter();
        header.writeByte(command);
        header.writeInt(payload.Length);
        // The header is always 5 bytes: command 3 with a 4-byte payload gives 03 00 00 00 04.
        stream.Write(header.getData(), 0, 5);
        stream.Write(payload, 0, payload.Length);
    }

    /// <summary>Reads one frame; the stream's end or a bad length throws.</summary>
    public static Message read(Stream stream)
    {
        byte[] header = new byte[5];
        // ReadExactly throws if the stream ends before all bytes arrive, which ends the receive
        // loop.
        stream.ReadExactly(header, 0, 5);
        myReader reader = new myReader(header);
        sbyte command = reader.readByte();
        int length = reader.readInt();
        // A length with its top bit set reads as negative and is rejected before the array is
        // made.
        if (length < 0) throw new InvalidDataException("Negative message length.");
        byte[] payload = new byte[length];
        stream.ReadExactly(payload, 0, length);
        return new Message(command, payload);
    }

    public void cleanup()
    {
        dos = null;
        dis = null;
        // Session_ME.sendMessage takes the bytes before the caller cleans up, so the queued copy
        // is unaffected.
        data = null;
    }
}

/// <summary>The connection's events and messages, delivered on the game's frame.</summary>
public interface IMessageHandler
{
    /// <summary>
    /// Game2's session passes true for isMain in every call.
    /// </summary>
    void onConnectOK(bool isMain);
    void onConnectionFail(bool isMain);
    void onDisconnected(bool isMain);
    void onMessage(Message message);
}

/// <summary>Command numbers: the feature commands 103–111 and the game commands numbered here.</summary>
public static class Cmd
{
    public const sbyte ME_CHAR = 1;
    public const sbyte GET_ITEM = 2;
    public const sbyte USE_ITEM = 3;
    public const sbyte SERVER_MESSAGE = 4;
    public const sbyte BIG_MESSAGE = 5;
    public const sbyte VIEW_INFO = 6;
    public const sbyte ITEM_PLAYER = 7;
    public const sbyte BENEFIT = 103;
    public const sbyte NEWS = 104;
    public const sbyte BENEFIT_CLAIM = 105;
    public const sbyte SPIN_OPEN = 106;
    public const sbyte SPIN = 107;
    public const sbyte GEM = 108;
    public const sbyte COLLECTION = 109;
    public const sbyte LABORATORY = 110;
    public const sbyte PREDICTION = 111;
}

/// <summary>Big-endian Java-style data reader; a read past the end throws.</summary>
public class myReader
{
    private readonly byte[] buffer;
    private int posRead;

    public myReader(byte[] data) { buffer = data; }

    private byte next()
    {
        if (posRead >= buffer.Length) throw new EndOfStreamException("Read past the end of the message.");
        return buffer[posRead++];
    }

    public int available() { return buffer.Length - posRead; }
    public sbyte readByte() { return (sbyte)next(); }
    public int readUnsignedByte() { return next(); }
    public bool readBoolean() { return next() != 0; }
    public short readShort() { return (short)readUnsignedShort(); }
    /// <summary>
    /// C# evaluates left to right, so the first byte is the high one: 12 34 gives 0x1234, and
    /// readShort turns FF FF into -1.
    /// </summary>
    public int readUnsignedShort() { return (next() << 8) | next(); }
    /// <summary>
    /// Both halves are unsigned, so FF FF FF FE gives -2 only through the shift.
    /// </summary>
    public int readInt() { return (readUnsignedShort() << 16) | readUnsignedShort(); }
    /// <summary>
    /// The (uint) cast keeps the low half's sign from filling the high 32 bits.
    /// </summary>
    public long readLong() { return ((long)readInt() << 32) | (uint)readInt(); }

    /// <summary>A 2-byte length, then that many bytes of modified UTF-8.</summary>
    public string readUTF()
    {
        int length = readUnsignedShort();
        // length counts bytes, not characters, and the loop stops at that byte count.
        if (length > available()) throw new EndOfStreamException("String runs past the end of the message.");
        StringBuilder text = new StringBuilder(length);
        int end = posRead + length;
        while (posRead < end)
        {
            int a = next();
            // A lead byte below 0x80 is one byte, a 110xxxxx lead starts two, and anything else
            // starts three: C3 A9 gives (3 << 6) | 0x29 = 0xE9.
            if (a < 0x80) text.Append((char)a);
            else if ((a & 0xE0) == 0xC0) text.Append((char)(((a & 0x1F) << 6) | (next() & 0x3F)));
            else { int b = next(); text.Append((char)(((a & 0x0F) << 12) | ((b & 0x3F) << 6) | (next() & 0x3F))); }
        }
        return text.ToString();
    }
}

/// <summary>Big-endian Java-style data writer.</summary>
public class myWriter
{
    private readonly MemoryStream buffer = new MemoryStream();

    public void writeByte(sbyte value) { buffer.WriteByte((byte)value); }
    public void writeByte(int value) { buffer.WriteByte((byte)value); }
    public void writeBoolean(bool value) { buffer.WriteByte(value ? (byte)1 : (byte)0); }
    /// <summary>
    /// High byte first: 0x1234 writes 12 34.
    /// </summary>
    public void writeShort(int value) { writeByte(value >> 8); writeByte(value); }
    public void writeInt(int value) { writeShort(value >> 16); writeShort(value); }
    public void writeLong(long value) { writeInt((int)(value >> 32)); writeInt((int)value); }

    public void writeUTF(string value)
    {
        MemoryStream bytes = new MemoryStream();
        foreach (char c in value)
        {
            // Char 0 goes to the two-byte form C0 80, so the encoded string holds no zero byte;
            // each surrogate half takes three bytes.
            if (c >= 1 && c < 0x80) bytes.WriteByte((byte)c);
            else if (c < 0x800) { bytes.WriteByte((byte)(0xC0 | (c >> 6))); bytes.WriteByte((byte)(0x80 | (c & 0x3F))); }
            else { bytes.WriteByte((byte)(0xE0 | (c >> 12))); bytes.WriteByte((byte)(0x80 | ((c >> 6) & 0x3F))); bytes.WriteByte((byte)(0x80 | (c & 0x3F))); }
        }
        // The limit is on encoded bytes because the prefix is an unsigned 16-bit length.
        if (bytes.Length > 65535) throw new ArgumentException("String too long for writeUTF.");
        writeShort((int)bytes.Length);
        bytes.WriteTo(buffer);
    }

    public byte[] getData() { return buffer.ToArray(); }
}
