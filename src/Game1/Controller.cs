/*
 * Handles the session's connection events and messages through one shared instance. Connection
 * events set static flags that other code reads, and failures open the OK dialog. Each message is
 * sent by its command to a reader: the character is read here, and the feature messages go to
 * ServerFeatureUI and FeaturePanels. A message whose command isn't listed is ignored.
 */
using System;
using UnityEngine;

namespace Game1
{
    /// <summary>Connection events and the server's messages, handled on the game's frame.</summary>
    public class Controller : IMessageHandler
    {
        protected static Controller me;

        public static bool isConnectOK;

        public static bool isConnectionFail;

        public static bool isDisconnected;

        public static bool isMain;

        /// <summary>
        /// Made on first use. Main passes this same instance to the session as its handler.
        /// </summary>
        public static Controller gI()
        {
            if (Controller.me == null)
            {
                Controller.me = new Controller();
            }
            return Controller.me;
        }

        public void onConnectOK(bool isMain)
        {
            Controller.isMain = isMain;
            // Success clears both failure flags. A failure or a disconnect clears only
            // isConnectOK.
            isConnectOK = true; isConnectionFail = isDisconnected = false;
            GameScr.info1.addInfo("Đã kết nối máy chủ", 0);
        }

        public void onConnectionFail(bool isMain)
        {
            Controller.isMain = isMain;
            isConnectionFail = true; isConnectOK = false;
            // Loading ends on failure too, so the world stops showing its loading text.
            Char.isLoadingMap = false;
            GameCanvas.startOKDlg("Không thể kết nối tới máy chủ. Hãy kiểm tra máy chủ rồi vào lại.");
        }

        public void onDisconnected(bool isMain)
        {
            Controller.isMain = isMain;
            isDisconnected = true; isConnectOK = false;
            GameCanvas.startOKDlg("Mất kết nối với máy chủ.");
        }

        public void onMessage(Message msg)
        {
            // Options read from this message take this game's option templates.
            ItemOption.optionTemplates = GameScr.gI().iOptionTemplates;
            // An exception from any reader is logged with the command and then dropped, so
            // handling of later messages goes on. Fields already set before the error keep their
            // new values.
            try
            {
                switch (msg.command)
                {
                    case Cmd.ME_CHAR: readMyChar(msg.reader()); break;
                    case Cmd.SERVER_MESSAGE:
                        {
                            string text = msg.reader().readUTF();
                            // A spin notice is left to ServerFeatureUI when it returns true; any
                            // other text becomes an info line.
                            if (!ServerFeatureUI.HandleSpinNotice(text)) GameScr.info1.addInfo(text, 0);
                            break;
                        }
                    case Cmd.BIG_MESSAGE:
                        {
                            // The avatar comes before the text. The reads must follow the order
                            // the server writes them.
                            short avatar = msg.reader().readShort();
                            string text = msg.reader().readUTF();
                            // When the spin UI doesn't take the message, it opens a popup for
                            // 100000 clock units. Its Npc has id -1 and carries only the avatar.
                            if (!ServerFeatureUI.TryDelaySpinMessage(avatar, text)) ChatPopup.addBigMessage(text, 100000, new Npc(-1, 0, 0, 0, 0, 0) { avatar = avatar });
                            break;
                        }
                    case Cmd.BENEFIT: ServerFeatureUI.ReadBenefits(msg); break;
                    case Cmd.NEWS: ServerFeatureUI.ReadNews(msg); break;
                    case Cmd.SPIN_OPEN:
                    // Both spin commands go to the same reader.
                    case Cmd.SPIN: ServerFeatureUI.ReadSpin(msg); break;
                    case Cmd.GEM: FeaturePanels.ReadGem(msg); break;
                    case Cmd.COLLECTION: FeaturePanels.ReadCollection(msg); break;
                    case Cmd.LABORATORY: FeaturePanels.ReadLaboratory(msg); break;
                    case Cmd.PREDICTION: FeaturePanels.ReadPrediction(msg); break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[CONTROLLER] cmd=" + msg.command + " error=" + ex);
            }
        }

        /// <summary>The character: name, money, stats, then body, bag and box.</summary>
        private void readMyChar(myReader r)
        {
            // Fields are read in one fixed order: name, money, pet flag, clan, stats, then items.
            // Reading one field in a different place shifts every field after it.
            Char c = Char.myCharz();
            c.cName = r.readUTF();
            c.cPower = r.readLong(); c.xu = r.readLong(); c.luong = r.readInt(); c.luongKhoa = r.readInt();
            c.havePet = r.readBoolean();
            string clan = r.readUTF();
            // An empty clan name means no clan, so the field is set to null rather than to a Clan
            // with no name.
            c.clan = clan.Length > 0 ? new Clan { name = clan } : null;
            c.cHP = r.readLong(); c.cHPFull = r.readLong(); c.cMP = r.readLong(); c.cMPFull = r.readLong();
            c.cDamFull = r.readLong(); c.cDefull = r.readLong();
            c.cCriticalFull = r.readInt(); c.tlNeDon = r.readInt();
            // Three item lists follow in the order body, bag, box. Each item's template is looked
            // up by id through ItemTemplates.get.
            c.arrItemBody = Item.readItems(r, ItemTemplates.get); c.arrItemBag = Item.readItems(r, ItemTemplates.get); c.arrItemBox = Item.readItems(r, ItemTemplates.get);
            // The character has arrived, so the loading text ends here.
            Char.isLoadingMap = false;
        }
    }
}
