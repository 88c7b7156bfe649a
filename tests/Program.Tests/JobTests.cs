/*
 * Opens each main-menu job through Menu, acts on it with Play's clicks, touches and frame steps,
 * and asserts on drawn text, on records in GUI.items, on item counts from BagCount and on fields
 * of Game1, Game2 and the world1 and world2 data. The last two tests switch to the second tab and
 * check that its client and server state stay apart from the first tab's.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Each main-menu job as a player runs it, against the server stand-in.</summary>
public class JobTests : Online
{
    [Fact]
    public void AutoMenuSwitchesAModeOn()
    {
        Menu("Menu Auto");
        Play.Click("Nhặt đồ");
        Assert.False(Game1.FeaturePanels.IsOpen());
        Assert.True(Play.WaitFor("Auto Nhặt đồ: BẬT"));
    }

    [Fact]
    public void InventoryMovesItemsBetweenBagBoxAndBody()
    {
        Menu("Túi đồ");
        Play.Click("50");
        Assert.True(Play.Shows("Thỏi vàng") && Play.Shows("Cất vào"));
        Play.Click("Cất vào");
        // Storing moves the whole stack: the bag's count of id 457 reaches 0 and the box's third
        // slot, index 2, holds that template; taking it back returns all 50.
        Assert.True(Play.Until(() => BagCount(457) == 0));
        Assert.Equal(457, Game1.Char.myCharz().arrItemBox[2].template.id);
        Play.Click("Rương đồ");
        Play.Click("50");
        Play.Click("Lấy ra");
        Assert.True(Play.Until(() => BagCount(457) == 50));
        Assert.True(Play.WaitFor("Đã lấy ra Thỏi vàng"));
    }

    [Fact]
    public void NewsListsTitlesAndShowsTheChosenBody()
    {
        Menu("Bảng tin");
        Assert.True(Play.WaitFor("Bảo trì máy chủ"));
        // The title is clicked as the list draws it, cut short with two dots.
        Play.Click("Sự kiện Vòng qu..");
        Assert.True(Play.Shows("Mỗi lượt quay cộng 1 điểm."));
    }

    [Fact]
    public void BenefitsLoadTabsAndClaimARow()
    {
        Menu("Phúc lợi");
        Assert.True(Play.WaitFor("Nạp tích lũy"));
        Assert.True(Play.Shows("Nạp 20.000") && Play.Shows("50000/20000"));
        // The first tab shows the deposit rows and hides the login rows until their tab is picked.
        Assert.False(Play.Shows("Đăng nhập 1 ngày"));
        Play.Click("Nhận", true);
        Assert.True(Play.WaitFor("Đã nhận"));
        Assert.Equal(55, BagCount(457));
        Play.Click("Đăng nhập");
        Assert.True(Play.Shows("Đăng nhập 7 ngày"));
        // The second tab reads the same reply, rows of other tabs included.
        Management.ChangeTab(1);
        Menu("Phúc lợi");
        Assert.True(Play.WaitFor("Nạp tích lũy"));
        Play.Click("Đăng nhập");
        // After the tab switch the same filter still applies: the login row shows and the deposit
        // row stays hidden.
        Assert.True(Play.Shows("Đăng nhập 7 ngày") && !Play.Shows("Nạp 20.000"));
    }

    [Fact]
    public void AndroidTouchDragOnABenefitRowScrollsItsRewardStripInBothTabs()
    {
        Application.platform = RuntimePlatform.Android;
        for (int tab = 0; tab < 2; tab++)
        {
            Management.ChangeTab(tab);
            Menu("Phúc lợi");
            Assert.True(Play.WaitFor("Nạp tích lũy"));
            // On the row's title line the mouse path only scrolls the list; the touch path classes the drag by its axis.
            Rect title = GUI.items.First(i => i.text == "Nạp 20.000").rect;
            // Flips the title's vertical middle from GUI's top-left origin to Input's bottom-left
            // one: with Screen.height 720 and a title at y 100 with height 20, the touch goes at
            // 610.
            float y = UnityEngine.Screen.height - (title.y + title.height / 2);
            // The finger goes down at x 800 and moves to 730, 660, 590 and 520, one frame each,
            // giving a 280-pixel leftward drag with no vertical movement.
            for (int x = 800; x >= 520; x -= 70) { Input.SetTouch(x == 800 ? TouchPhase.Began : TouchPhase.Moved, new Vector2(x, y)); Play.Frames(1); }
            Input.SetTouch(TouchPhase.Ended, new Vector2(520, y));
            Play.Frames(2);
            Assert.True(Play.Shows("<") && Play.Shows("x50"));
            // The drag scrolled the reward strip without claiming the row.
            Assert.True(Play.Shows("Nhận") && !Play.Shows("Đã nhận"));
        }
    }

    [Fact]
    public void SpinFallsBackToSpareKeysAnimatesToTheWonSlotAndShowsThePopupAfter()
    {
        Menu("Vòng quay");
        Assert.True(Play.WaitFor("Quay x10"));
        Play.Click("Quay x100");
        Assert.True(Play.Shows("không đủ chìa"));
        Play.Click("Quay x10");
        Assert.True(Play.WaitFor("ĐANG QUAY..."));
        // The counts check which stacks the x10 spin took from: id 1544 ends at 3 and id 1778
        // falls below 12.
        Assert.Equal(3, BagCount(1544));
        Assert.True(BagCount(1778) < 12);
        // The result popup stays null while the wheel animates and appears only once the won slot
        // is shown.
        Assert.Null(Game1.ChatPopup.serverChatPopUp);
        Assert.True(Play.WaitFor("ĐÃ TRÚNG"));
        Assert.NotNull(Game1.ChatPopup.serverChatPopUp);
        Play.Click("Đóng");
        Assert.Null(Game1.ChatPopup.serverChatPopUp);
        Play.Click("NHẬN QUÀ");
        Assert.True(Play.WaitFor("ĐÃ NHẬN"));
    }

    [Fact]
    public void CollectionPutsABagItemIn()
    {
        Menu("Sổ sưu tầm");
        Assert.True(Play.Until(() => !Play.Shows("Đang tải dữ liệu...")));
        Assert.True(Play.Shows("ON") && Play.Shows("Chưa có đồ đã gán"));
        // The last 64x64 texture drawn is taken as the bag slot and clicked at its centre, so this
        // depends on draw order.
        Rect slot = GUI.items.Last(i => i.text == "64x64").rect;
        Play.ClickAt(slot.x + slot.width / 2, slot.y + slot.height / 2);
        Assert.True(Play.Shows("Chỉ có tác dụng"));
        Play.Click("Sử dụng");
        Assert.True(Play.WaitFor("Tấn công +50"));
        Assert.Equal(0, BagCount(300));
        Play.Click("Cải trang Thỏ ngọc");
        Play.Click("Lấy ra");
        Assert.True(Play.Until(() => BagCount(300) == 1));
        Assert.True(Play.Shows("Chưa có đồ đã gán"));
    }

    [Fact]
    public void GemUpgradeRaisesTheLevel()
    {
        Menu("Khảm ngọc");
        Assert.True(Play.WaitFor("Đã kích hoạt - Cấp 1"));
        Play.Click("Nâng cấp");
        Assert.True(Play.WaitFor("Đã kích hoạt - Cấp 2"));
        Assert.Equal(1, BagCount(14));
    }

    [Fact]
    public void PredictionShowsTheRoundAndCountsAWager()
    {
        Menu("Dự đoán");
        Assert.True(Play.WaitFor("PHIÊN #1024"));
        Assert.True(Play.Shows("120k Xu bạc"));
        Play.Click("ĐẶT LỚN");
        Assert.True(Play.Until(() => BagCount(1567) == 190));
        Assert.True(Play.WaitFor("Đã cược: 10"));
        Play.Click("Chat");
        Assert.True(Play.WaitFor("Nhập nội dung chat ở bảng của máy chủ."));
    }

    [Fact]
    public void LostServerIsToldInADialog()
    {
        StopServers();
        Assert.True(Play.WaitFor("Mất kết nối với máy chủ."));
        Assert.True(Game1.Controller.isDisconnected);
        Play.Click("OK");
        Assert.False(Play.Shows("Mất kết nối"));
    }

    [Fact]
    public void Game2TabRunsTheMenuJobsAgainstItsOwnServer()
    {
        Rect button = GUI.items.Last(i => i.text == "96x96").rect;
        // The last 96x96 texture drawn is taken as the tab button and clicked 4 pixels inside its
        // top-left corner.
        Play.ClickAt(button.x + 4, button.y + 4);
        Assert.Equal(TabType.Tab1, Management.tab);
        Assert.True(Play.WaitFor("Thợ săn"));
        Menu("Phúc lợi");
        Assert.True(Play.WaitFor("Nạp tích lũy"));
        Play.Click("Nhận", true);
        Assert.True(Play.WaitFor("Đã nhận"));
        // Only world2's first benefit row is marked received, so the claim reached that tab's own
        // server and not world1.
        Assert.True(world2.Data.benefitRows[0].received);
        Assert.False(world1.Data.benefitRows[0].received);
    }

    [Fact]
    public void Game2HoldsTheViewedCharactersItemDetail()
    {
        Management.ChangeTab(1);
        // Polls at most 100 times, sleeping 10 ms and stepping one frame each time, about a second
        // in all, until the viewed character's info arrives.
        for (int i = 0; i < 100 && Game2.GameScr.currentCharViewInfo == null; i++) { System.Threading.Thread.Sleep(10); Play.Frames(1); }
        Item item = Game2.GameScr.currentCharViewInfo.arrItemBody[0];
        Assert.Equal(1200, item.saleCoinLock);
        Assert.Equal(2, item.options.size());
        Assert.Equal("Số sao pha lê 3", ((ItemOption)item.options.elementAt(1)).getOptionString());
        Assert.True(Play.WaitFor("Thợ săn"));
    }
}
