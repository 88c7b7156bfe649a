/*
 * Checks that messages survive the byte encoding and that a character message is decoded. The
 * first test writes each primitive with myWriter, checks the leading bytes, then reads all of them
 * back with myReader until the stream is empty. CharMessage builds a character message for Game1's
 * Controller. The test then reads the name, clan, bag, body and box from Char.myCharz.
 */
using System.IO;
using Xunit;

public class WireTests : Sandbox
{
    [Fact]
    public void MessageWrittenReadsBackBigEndianWithModifiedUtf8()
    {
        Message sent = new Message(Cmd.BENEFIT);
        myWriter w = sent.writer();
        w.writeByte(-2); w.writeByte(200); w.writeShort(-300); w.writeShort(65000); w.writeInt(-70000);
        w.writeLong(-5000000000L); w.writeBoolean(true); w.writeUTF("Phúc lợi \0 ✓");
        byte[] data = sent.getData();
        // -2 is 0xFE, 200 is 200, and -300 as a big-endian short is 0xFE 0xD4.
        Assert.Equal(new byte[] { 0xFE, 200, 0xFE, 0xD4 }, data[0..4]);
        Message received = new Message(sent.command, data);
        myReader r = received.reader();
        Assert.Equal(-2, r.readByte());
        Assert.Equal(200, r.readUnsignedByte());
        Assert.Equal(-300, r.readShort());
        Assert.Equal(65000, r.readUnsignedShort());
        Assert.Equal(-70000, r.readInt());
        Assert.Equal(-5000000000L, r.readLong());
        Assert.True(r.readBoolean());
        // The string takes 18 bytes: 8 ASCII characters, 2 for ú, 3 for ợ, 2 for the NUL in
        // modified UTF-8 and 3 for ✓. A 2-byte length comes first, which makes 20.
        Assert.Equal(20, r.available());
        Assert.Equal("Phúc lợi \0 ✓", r.readUTF());
        Assert.Equal(0, r.available());
        // Reading past the end throws instead of returning a default.
        Assert.Throws<EndOfStreamException>(() => r.readByte());
        Assert.Equal(103, received.command);
    }

    static Message CharMessage(string name, short bagItem)
    {
        Message m = new Message(Cmd.ME_CHAR);
        myWriter w = m.writer();
        w.writeUTF(name); w.writeLong(1500000); w.writeLong(10); w.writeInt(20); w.writeInt(30); w.writeBoolean(true); w.writeUTF("");
        for (int i = 0; i < 6; i++) w.writeLong(100 + i);
        w.writeInt(5); w.writeInt(6);
        // A one-slot body list whose item id is -1, so the slot stays null.
        w.writeByte(1); w.writeShort(-1);
        w.writeByte(2); w.writeShort(bagItem); w.writeInt(3); w.writeByte(1); w.writeByte(0); w.writeInt(9); w.writeShort(999); w.writeInt(1); w.writeByte(0);
        // An empty box list.
        w.writeByte(0);
        return new Message(m.command, m.getData());
    }

    [Fact]
    public void Game1ControllerHandsTheCharacterToMyCharz()
    {
        Game1.ItemTemplates.add(new ItemTemplate { id = 13, type = 29, name = "Đậu thần", description = "" });
        Game1.GameScr.gI().iOptionTemplates = new[] { new ItemOptionTemplate { id = 0, name = "Tấn công +#" } };
        Game1.Controller.gI().onMessage(CharMessage("Goku", 13));
        Game1.Char me = Game1.Char.myCharz();
        Assert.Equal("Goku", me.cName);
        Assert.Null(me.clan);
        // 105 is the last of the six longs written, 100 to 105.
        Assert.Equal(105, me.cDefull);
        Assert.Single(me.arrItemBody);
        Assert.Null(me.arrItemBody[0]);
        Assert.Equal(3, me.arrItemBag[0].quantity);
        // The template's # is replaced by the option value 9.
        Assert.Equal("Tấn công +9", me.arrItemBag[0].itemOption[0].getOptionString());
        Assert.Null(me.arrItemBag[1]);
        Assert.Empty(me.arrItemBox);
    }
}
