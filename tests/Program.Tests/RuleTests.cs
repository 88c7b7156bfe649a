/*
 * Drives the first game through its menus against a live local server and checks the error paths.
 * The Online base class sets up the server world and a started game. Some tests change server data
 * in world1 while the game runs. Others feed hand-built or altered messages into Game1's
 * Controller and then read what the next frame draws.
 */
using System;
using System.Linq;
using System.Reflection;
using GameServer;
using Xunit;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests : Online
{
    /// <summary>
    /// Rebuilds the message from its command and bytes, so it reads as if it had arrived off the
    /// wire.
    /// </summary>
    static Message Received(Message m) { return new Message(m.command, m.getData()); }

    [Fact]
    public void BenefitRefreshAfterAClaimKeepsTheChosenTab()
    {
        Menu("Phúc lợi");
        Assert.True(Play.WaitFor("Nạp tích lũy"));
        Play.Click("Đăng nhập");
        Play.Click("Nhận", true);
        // The claim adds 300 of item 1567 to the bag.
        Assert.True(Play.Until(() => BagCount(1567) == 300));
        Assert.True(Play.Shows("Đăng nhập 7 ngày") && Play.Shows("Đã nhận"));
        // The other tab's "Nạp 20.000" row stays hidden, which shows that the refresh kept the
        // chosen tab.
        Assert.False(Play.Shows("Nạp 20.000"));
    }

    [Fact]
    public void ServerRefusalEndsThePendingSpinWithItsText()
    {
        ItemData[] bag = world1.Data.character.bag;
        // Every empty bag slot is filled, so the server has a reason to refuse the spin.
        for (int i = 0; i < bag.Length; i++) if (bag[i] == null) bag[i] = new ItemData { id = 21, quantity = 1 };
        Menu("Vòng quay");
        Assert.True(Play.WaitFor("Quay x1"));
        Play.Click("Quay x1");
        Assert.True(Play.WaitFor("Hành trang cần ít nhất"));
        Assert.True(Play.Shows("VÒNG QUAY NHÂN PHẨM"));
        // The refused spin leaves the three 1544 items that the bag already held.
        Assert.Equal(3, BagCount(1544));
    }

    [Fact]
    public void UnansweredSpinTimesOutAndWaitsForAReload()
    {
        Menu("Vòng quay");
        Assert.True(Play.WaitFor("Quay x1"));
        // Stopping the servers drops the connection before the spin is sent.
        StopServers();
        Assert.True(Play.WaitFor("Mất kết nối với máy chủ."));
        Play.Click("OK");
        Play.Click("Quay x1");
        Assert.True(Play.Shows("ĐANG XÁC NHẬN..."));
        // The connection is gone, so the spin gets no answer; its request time is moved 11 s back.
        FieldInfo requestedAt = typeof(Game1.ServerFeatureUI).GetField("spinRequestedAt", BindingFlags.NonPublic | BindingFlags.Static);
        requestedAt.SetValue(null, (long)requestedAt.GetValue(null) - 11000);
        // Two frames let the spin timeout check see the moved request time.
        Play.Frames(2);
        Assert.True(Play.Shows("Đang tải vòng quay..."));
        Play.Click("Đang tải vòng quay...");
        // The confirming label is gone once the reload is clicked.
        Assert.False(Play.Shows("ĐANG XÁC NHẬN..."));
    }

    [Fact]
    public void ClosedRoundRefusesAWagerWithoutSending()
    {
        // The round is closed on the server side, so the client must refuse on its own.
        world1.Data.prediction.enabled = false;
        Menu("Dự đoán");
        Assert.True(Play.WaitFor("PHIÊN #1024"));
        Play.Click("ĐẶT LỚN");
        Assert.True(Play.Shows("Hiện chưa thể đặt"));
        Play.Frames(30);
        // After 30 frames the 200 items of 1567 are untouched, so no wager was sent or charged.
        Assert.Equal(200, BagCount(1567));
    }

    [Fact]
    public void GoldBlockIsUsedOnlyWhenEveryFieldIsValid()
    {
        Menu("Dự đoán");
        Assert.True(Play.WaitFor("THỎI VÀNG"));
        // An invalid rate on the server makes the gold block show its waiting label instead of
        // being usable.
        world1.Data.prediction.goldRate = -1;
        Assert.True(Play.WaitFor("THỎI VÀNG · CHỜ"));
        Play.Click("THỎI VÀNG · CHỜ");
        Assert.True(Play.Shows("THỎI VÀNG CHƯA SẴN SÀNG"));
    }

    [Fact]
    public void BadCountsAreRejectedBeforeTheListsAreCleared()
    {
        Menu("Sổ sưu tầm");
        Assert.True(Play.Until(() => Play.Shows("Chưa có đồ đã gán")));
        Message catalog = new Message(Cmd.COLLECTION);
        // A collection message with counts that the following data does not fill.
        catalog.writer().writeByte(0); catalog.writer().writeByte(0); catalog.writer().writeByte(1); catalog.writer().writeInt(2);
        for (int i = 0; i < 5; i++) catalog.writer().writeInt(0);
        catalog.writer().writeInt(0);
        Game1.Controller.gI().onMessage(Received(catalog));
        Play.Frames(1);
        // The empty-list text does not appear, so the earlier list survived the rejected message.
        Assert.False(Play.Shows("Không có vật phẩm"));
        Play.Tap(UnityEngine.KeyCode.Escape);
        Menu("Dự đoán");
        Assert.True(Play.WaitFor("PHIÊN #1024"));
        Message request = new Message(Cmd.PREDICTION);
        request.writer().writeByte(0);
        // The server gives exactly one reply to a state request, and that reply is corrupted
        // below.
        Message state = world1.Handle(Received(request)).Single();
        byte[] data = state.getData();
        // The history count (after the round, counts, totals, dice and flags) claims more than follows.
        int at = 1 + 1 + 8 + 4 + 4 + 4 + 8 + 8 + 12 + 2;
        data[at] = 0x7F;
        Game1.Controller.gI().onMessage(new Message(Cmd.PREDICTION, data));
        Play.Frames(1);
        // Each history entry draws an "L" or "N" twice, so six entries remain, and the bad count
        // did not wipe the list.
        Assert.Equal(6, UnityEngine.GUI.items.Count(i => i.text == "L" || i.text == "N") / 2);
    }
}
