// The screen as text: what the active objects of the scene show (menus, board, dialogs, banners), the buttons
// that can be pressed there, and what the game did outside (URLs opened, notifications, errors).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Builds the whole text view on each call. The state kept between calls is the describing field
/// below, plus the printed-so-far counters and strings on the GameSession, so that outside events
/// are reported once each.
/// </summary>
public static class ScreenPrinter
{
    /// <summary>
    /// Sections come in a fixed order: a heading naming the current menu, then each visible menu
    /// (the gameplay menu gets the board first), the back button, the quick-help and general
    /// message boxes, overlays, and last the outside events. Trailing newlines are trimmed from the
    /// result.
    /// </summary>
    public static string Print(GameSession s)
    {
        var o = new StringBuilder();
        MenuAdminBehavior admin = Globals.menuAdminBehavior;
        if (admin == null)
        {
            // Before the menu admin exists, only this heading stands in for the menus; the message
            // box, overlays and outside events below are still printed.
            o.AppendLine("== (loading) ==");
        }
        else
        {
            o.AppendLine("== " + admin.currentMenu + (admin.isDoingTransition ? " (changing)" : "") + " ==");
            foreach (Transform menu in Menus(admin))
            {
                // A menu counts as hidden if it is inactive or moved far to the left (local x
                // below -4000), even while it is still active.
                if (!menu.gameObject.activeInHierarchy || menu.localPosition.x < -4000f) continue;
                o.AppendLine("[" + menu.name + "]");
                if (menu == admin.Gameplay) Board(o);
                Describe(menu.gameObject, o);
                // For the accounts menu, its content window is described as well, with its own
                // lines placed right after the menu's.
                if (menu == admin.NorvitiaAccounts && Globals.norvitiaAccountsBehavior != null)
                    Describe(Globals.norvitiaAccountsBehavior.contentMainWindow, o);
            }
            // The back button is listed only while it is active and no dialog covers it.
            if (admin.transBackButton.gameObject.activeInHierarchy && GameSession.CoveredBy(admin.transBackButton.gameObject) == null)
                o.AppendLine("back button: press MenuAdminBehavior OnBackButtonPressedGeneral (or key Escape)");
        }
        if (Globals.menuGameplay != null && Globals.menuGameplay.gameObject.activeInHierarchy)
            MessageBox("quick help", Globals.menuGameplay.mbQuickHelp, o);
        MessageBox("message", Globals.messageBoxBehavior, o);
        Overlays(o);
        Outside(s, o);
        return o.ToString().TrimEnd('\n');
    }

    /// <summary>
    /// Only these menus, in this order, are ever printed as menu sections.
    /// </summary>
    static IEnumerable<Transform> Menus(MenuAdminBehavior a) => new[]
    {
        a.MainMenu, a.Gameplay, a.Settings, a.SelectMode, a.SelectPack, a.SelectLevel, a.HelpSelectMode, a.HelpGameplay,
        a.Goals, a.Connect, a.Credits, a.Upgrade, a.NorvitiaAccounts,
    };

    #region Menus and dialogs

    /// <summary>Texts, buttons (with their label), toggles, text fields and list items of the active part of a tree.</summary>
    static void Describe(GameObject root, StringBuilder o)
    {
        // Walk fills these collectors. They are printed after the walk, so levels, packs, presses
        // and clicks come below the tree's plain texts. Each press is a pair of a target name and
        // a method name with its caption.
        var presses = new List<(string target, string method)>();
        var clicks = new List<string>();
        var levels = new List<string>();
        var packs = new List<string>();
        var labels = new HashSet<tk2dTextMesh>();
        // Walk compares against this so the root is let through even when it is a message box
        // itself, while message boxes nested inside it are skipped.
        describing = root;
        Walk(root.transform, o, presses, clicks, levels, packs, labels, true);
        // The label pass runs over the whole tree first, so every text used as a button caption is
        // known before any text is printed or left out.
        Walk(root.transform, o, presses, clicks, levels, packs, labels, false);
        // Level items are printed five per line; for example, 12 levels give lines of 5, 5 and 2.
        for (int i = 0; i < levels.Count; i += 5)
            o.AppendLine("  " + string.Join("  ", levels.Skip(i).Take(5)));
        if (packs.Count > 0) o.AppendLine("  packs: " + string.Join("  ", packs));
        // Each target is printed once with its distinct methods. The caption is part of the method
        // string, so the same method with two different captions appears twice.
        foreach (var group in presses.GroupBy(p => p.target))
            o.AppendLine("  press " + group.Key + ": " + string.Join(" ", group.Select(p => p.method).Distinct()));
        if (clicks.Count > 0) o.AppendLine("  click: " + string.Join(" ", clicks));
    }

    static GameObject describing;

    /// <summary>The first pass only finds the buttons' labels (a text on the button or just under it); the second
    /// prints the other texts and gathers the buttons and lists.</summary>
    static void Walk(Transform t, StringBuilder o, List<(string, string)> presses, List<string> clicks, List<string> levels,
                     List<string> packs, HashSet<tk2dTextMesh> labels, bool findLabels)
    {
        GameObject go = t.gameObject;
        // Inactive objects and objects with a KxInput are skipped together with all their
        // children.
        if (!go.activeInHierarchy || go.GetComponent<KxInput>() != null) return;
        if (go.GetComponent<MessageBoxBehaviour>() != null && go != describing) return;   // printed as a box of its own
        if (go.GetComponent<NumberButton>() != null) return;   // shown with the board
        var items = go.GetComponents<tk2dUIItem>();
        // A label is sought only on objects that have UI items: first a text on the object itself,
        // otherwise the first active text among its direct children.
        tk2dTextMesh label = items.Length == 0 ? null : go.GetComponent<tk2dTextMesh>()
            ?? t.Cast<Transform>().Select(c => c.GetComponent<tk2dTextMesh>()).FirstOrDefault(m => m != null && m.gameObject.activeInHierarchy);
        // This pass prints nothing. It records only non-blank labels and keeps going through the
        // children, including those of level, pack and goal items.
        if (findLabels)
        {
            if (label != null && !string.IsNullOrWhiteSpace(label.text)) labels.Add(label);
            foreach (Transform child in t) Walk(child, o, presses, clicks, levels, packs, labels, true);
            return;
        }
        var level = go.GetComponent<SelectLevelItem>();
        if (level != null)
        {
            // A star counts as earned when its sprite id matches the "Star Small" sprite. An entry
            // reads like name:#<level no> <time> *-, meaning the first star is earned and the
            // second is not. The item's children are not walked, so its texts are not printed
            // again.
            int on = Globals.menuSelectLevel.scMain.GetSpriteIdByName("Star Small");
            levels.Add(go.name + ":#" + level.textLevelNo.text + " " + level.textTime.text + " "
                       + (level.spriteStar1.spriteId == on ? "*" : "-") + (level.spriteStar2.spriteId == on ? "*" : "-"));
            return;
        }
        var pack = go.GetComponent<PackItemBehavior>();
        if (pack != null)
        {
            // The pack shows its heading and description in parentheses, and its children are not
            // walked.
            packs.Add(go.name + "(" + pack.textHeading.text + " " + pack.textDescription.text + ")");
            return;
        }
        var goal = go.GetComponent<GoalItem>();
        if (goal != null)
        {
            int on = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("Star List On");
            // A goal shows [x] when its obtained sprite is the "Star List On" sprite, followed by
            // the description and the reward. The progress part is added only when its text is not
            // empty.
            o.AppendLine("  goal " + (goal.spriteObtained.spriteId == on ? "[x] " : "[ ] ") + Clean(goal.textGoalDescription.text)
                         + " | " + Clean(goal.textGoalReward.text) + (goal.textGoalProgress.text.Length > 0 ? " | " + goal.textGoalProgress.text : ""));
            return;
        }
        var text = go.GetComponent<tk2dTextMesh>();
        // A text is printed only if it is not blank, not a recorded button caption, and not the
        // gameplay timer, which the board heading shows instead.
        if (text != null && !labels.Contains(text) && !string.IsNullOrWhiteSpace(text.text) && text != Globals.menuGameplay?.textTime)
            o.AppendLine("  " + go.name + ": " + Clean(text.text));
        // A caption is added only when the first pass recorded this label, which means it is not
        // blank.
        string caption = label != null && labels.Contains(label) ? "(" + Clean(label.text) + ")" : "";
        // A covered object still has its texts and lists printed, but it gets no press, click,
        // toggle or text-field entry.
        bool covered = GameSession.CoveredBy(go) != null;   // behind a dialog: seen, not pressable
        // Each UI item adds one entry. With a message target and a method name it becomes "press
        // target: method(caption)"; otherwise the object's name goes to clicks, so an object with
        // several items is listed several times.
        foreach (var item in items.Where(i => !covered))
        {
            if (item.sendMessageTarget != null && item.SendMessageOnClickMethodName.Length > 0)
                presses.Add((item.sendMessageTarget.name, item.SendMessageOnClickMethodName + caption));
            else
                clicks.Add(go.name);
        }
        var toggle = go.GetComponent<tk2dUIToggleButton>();
        // A toggle appears among the clicks with its state, for example name[on].
        if (toggle != null && !covered) clicks.Add(go.name + (toggle.IsOn ? "[on]" : "[off]"));
        var window = go.GetComponent<CombinationWindowBehavior>();
        if (window != null)
            o.AppendLine("  combinations window at " + Mathf.RoundToInt(t.localPosition.x) + "," + Mathf.RoundToInt(t.localPosition.y) + " (drag <dx> <dy>)");
        var scroll = go.GetComponent<tk2dUIScrollableArea>();
        // Printed only when the content has length. The percentage is the scroll value times 100,
        // rounded, so a value of 0.25 gives 25%.
        if (scroll != null && scroll.ContentLength > 0) o.AppendLine("  " + go.name + ": scrolled " + Mathf.RoundToInt(scroll.Value * 100) + "%" + TopText(scroll));
        var input = go.GetComponent<tk2dUITextInput>();
        // A text field shows its current text in quotes.
        if (input != null && !covered) clicks.Add(go.name + "=\"" + input.Text + "\"");
        foreach (Transform child in t)
            Walk(child, o, presses, clicks, levels, packs, labels, false);
        // This runs after the children are walked, so the star line follows the won message's
        // texts. Stars are counted from the two star sprites that are active.
        if (go == Globals.menuGameplay?.transPuzzleWonMessageContents.gameObject)
        {
            var g = Globals.menuGameplay;
            int stars = (g.spriteStar1_2.gameObject.activeSelf ? 1 : 0) + (g.spriteStar2_2.gameObject.activeSelf ? 1 : 0);
            o.AppendLine("  *** puzzle won *** stars: " + stars + " of 2" + (Globals.gameBehavior.secondStarDisabled ? " (second star given up)" : ""));
        }
    }

    /// <summary>The text nearest the top of a scrolled area's view (among the texts placed directly in its content).</summary>
    static string TopText(tk2dUIScrollableArea scroll)
    {
        Transform content = scroll.contentContainer.transform;
        // A child's place in the view is its y plus the content's y. It is kept if that sum is at
        // most 40 and above minus the visible length, and the highest one wins. For example, with
        // the content at 300, a child at -280 sits at 20 and is kept, while one at -200 sits at
        // 100 and is dropped.
        tk2dTextMesh top = content.Cast<Transform>().Select(c => c.GetComponent<tk2dTextMesh>())
            .Where(m => m != null && m.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(m.text)
                        && m.transform.localPosition.y + content.localPosition.y <= 40f
                        && m.transform.localPosition.y + content.localPosition.y > -scroll.VisibleAreaLength)
            .OrderByDescending(m => m.transform.localPosition.y).FirstOrDefault();
        return top == null ? "" : ", top: " + Clean(top.text);
    }

    static void MessageBox(string title, MessageBoxBehaviour box, StringBuilder o)
    {
        // A box is printed only when it exists and its message panel is active.
        if (box == null || !box.transMessageBox.gameObject.activeInHierarchy) return;
        o.AppendLine("[" + title + " box]");
        Describe(box.transMessageBox.gameObject, o);
    }

    static void Overlays(StringBuilder o)
    {
        if (Globals.goalBehavior != null && Globals.goalBehavior.transBannersToShow.gameObject.activeInHierarchy)
            o.AppendLine("[goal banner] " + Clean(Globals.goalBehavior.textBannerDescription.text));
        var popup = Globals.popupMessageBehavior;
        if (popup != null && popup.transPanel.gameObject.activeInHierarchy)
            o.AppendLine("[popup] " + Clean(popup.LabelMessage.text));
        var accounts = Globals.norvitiaAccountsBehavior;
        // The accounts update popup is listed here only when the accounts menu is not the current
        // one, or when there is no menu admin.
        if (accounts != null && accounts.transUpdatePopup.gameObject.activeInHierarchy
            && (Globals.menuAdminBehavior == null || Globals.menuAdminBehavior.currentMenu != MenuAdminBehavior.MenuType.NorvitiaAccounts))
            o.AppendLine("[accounts] " + Clean(accounts.textUpdatePopup.text));
        AdminBehavior admin = Globals.adminBehavior;
        // Without the admin behaviour, the promotion overlays are skipped.
        if (admin == null) return;
        if (admin.transNorvitiaInterstitial.gameObject.activeInHierarchy)
        {
            o.AppendLine("[promotion]");
            Describe(admin.transNorvitiaInterstitial.gameObject, o);
        }
        if (admin.transNorvitiaBanner.gameObject.activeInHierarchy)
            o.AppendLine("[promotion banner] press norvitiaBanner ButtonNorvitiaBannerAd");
        if (admin.goNorvitiaDemoBanner.activeInHierarchy)
        {
            o.AppendLine("[demo banner]");
            Describe(admin.goNorvitiaDemoBanner, o);
        }
    }

    /// <summary>The on-screen keyboard, URLs opened, notifications scheduled and errors logged since the last print.</summary>
    static void Outside(GameSession s, StringBuilder o)
    {
        TouchScreenKeyboard keyboard = EngineHost.OpenKeyboard;
        if (keyboard != null)
            o.AppendLine("[keyboard open] \"" + keyboard.text + "\" (type <text>)");
        // Each counter on the session records how many entries of a growing list were already
        // printed. The loop prints only the newer entries and moves the counter past them.
        for (; s.urlsPrinted < EngineHost.OpenedUrls.Count; s.urlsPrinted++)
            o.AppendLine("[url opened] " + EngineHost.OpenedUrls[s.urlsPrinted]);
        // Only ad calls whose text ends in "true)" are printed, but the counter moves past every
        // call.
        for (; s.adsPrinted < NorvitiaAdSystem.Calls.Count; s.adsPrinted++)   // the test ads a code forces
            if (NorvitiaAdSystem.Calls[s.adsPrinted].EndsWith("true)"))
                o.AppendLine("[ad] " + NorvitiaAdSystem.Calls[s.adsPrinted]);
        for (; s.adChecksPrinted < IronSource.Calls.Count; s.adChecksPrinted++)
            o.AppendLine("[ad] IronSource " + IronSource.Calls[s.adChecksPrinted]);
        // Each notification shows its delay as days, hours and minutes, followed by its subtitle;
        // for example, 90000 seconds gives "in 1d 01:00".
        string notes = string.Join("; ", Prime31.EtceteraAndroid.scheduledNotifications
            .Select(n => "in " + TimeSpan.FromSeconds(n.secondsFromNow).ToString(@"d\d\ hh\:mm") + " \"" + n.subtitle + "\""));
        // The notification line is printed only when it differs from the last one printed, so
        // "none scheduled" appears once after the last notification is cleared.
        if (notes != s.notificationsPrinted)
        {
            s.notificationsPrinted = notes;
            o.AppendLine("[notifications] " + (notes.Length == 0 ? "none scheduled" : notes));
        }
        NorvitiaPlatform p = Globals.norvitiaPlatform;
        string layout = p == null ? "" : p.ScreenWidth + "x" + p.ScreenHeight + " " + p.screenVariation + ", visible " + p.ScreenExtendsWidth + "x" + p.ScreenExtendsHeight;
        // The screen line is likewise printed only when the layout text changes, and it is
        // remembered in the same step.
        if (layout != s.layoutPrinted) o.AppendLine("[screen] " + (s.layoutPrinted = layout));
        for (; s.errorsPrinted < s.Errors.Count; s.errorsPrinted++)
            o.AppendLine("[log] " + s.Errors[s.errorsPrinted].Split('\n')[0]);
        if (s.HasQuit) o.AppendLine("[the game has quit]");
    }

    #endregion

    #region The board

    static void Board(StringBuilder o)
    {
        GameBehavior gb = Globals.gameBehavior;
        // The board state is read from private fields by name. If any of these three is null,
        // nothing is printed, not even the heading.
        object puzzle = GameSession.Private(gb, "currentPuzzle");
        var numbers = (tk2dTextMesh[,])GameSession.Private(gb, "__textNumbers");
        var notes = (tk2dTextMesh[,])GameSession.Private(gb, "textMarkupCells");
        if (puzzle == null || numbers == null || notes == null) return;
        PuzzleSetup ps = gb.puzzleSetup;
        // The width and height give the board size. The region width and height place the
        // separators and the column gaps.
        int w = (int)GameSession.Private(puzzle, "width"), h = (int)GameSession.Private(puzzle, "height");
        int rw = (int)GameSession.Private(puzzle, "regionWidth"), rh = (int)GameSession.Private(puzzle, "regionHeight");
        bool killer = ps.sudokuType == PuzzleSetup.SudokuType.Killer;

        var head = new StringBuilder("board: " + ps.sudokuType + " " + ps.difficulty);
        head.Append(ps.isDailyChallenge ? " daily challenge" : " puzzle #" + ps.GetPuzzleLevelNo());
        if (Globals.menuGameplay.textTime.gameObject.activeInHierarchy) head.Append("  time " + Globals.menuGameplay.textTime.text);
        if (GameOptions.markupModeOn) head.Append("  [notes mode]");
        if (GameOptions.enableAutoMarkup) head.Append("  [auto notes]");
        if (gb.currentSelectedNumber > 0) head.Append("  selected: " + gb.currentSelectedNumber);
        // The selected cell is shown 1-based, column first. A negative x means no cell is
        // selected.
        if (gb.currentSelectedCell.x >= 0) head.Append("  cell: " + (gb.currentSelectedCell.x + 1) + " " + (gb.currentSelectedCell.y + 1));
        if ((bool)GameSession.Private(gb, "isSelectingCellForReveal")) head.Append("  [tap a cell to reveal]");
        if (gb.secondStarDisabled) head.Append("  [second star given up]");
        o.AppendLine(head.ToString());

        // Cages: a letter per cage, and the sum labels the board shows.
        var cage = new char[w, h];
        var sums = new List<string>();
        if (killer && gb.currentKiller != null)
        {
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    cage[x, y] = CageLetter(gb.currentKiller.GetCageId(x, y));
            foreach (KillerSumBehavior sum in gb.transKillerSumsParent.GetComponentsInChildren<KillerSumBehavior>())
                sums.Add(cage[sum.cellx, sum.celly] + "=" + sum.textSum.text + (sum.textSum.color == gb.ColorKillerSumNegative ? "!" : ""));
        }

        // Column numbers are padded to two characters, with two extra spaces before each region
        // after the first. With a width of 9 and a region width of 3, columns 4 and 7 get the gap,
        // which lines up with the "| " in the rows.
        string columns = "     " + string.Join(" ", Enumerable.Range(1, w).Select(c => (c % rw == 1 && c > 1 ? "  " : "") + c.ToString().PadRight(2)));
        o.AppendLine(columns + (killer ? "      cages" : ""));
        var noteList = new List<string>();
        for (int y = 0; y < h; y++)
        {
            if (y > 0 && y % rh == 0)
                o.AppendLine("     " + string.Join("+-", Enumerable.Range(0, w / rw).Select(_ => new string('-', rw * 3))));
            var line = new StringBuilder((y + 1).ToString().PadLeft(3) + "  ");
            for (int x = 0; x < w; x++)
            {
                if (x > 0 && x % rw == 0) line.Append("| ");
                string v = numbers[x, y].text.Trim();
                Color c = numbers[x, y].color;
                // A number drawn in near-pure red gets a "!" in place of the space after it.
                bool red = c.r > 0.9f && c.g < 0.1f && c.b < 0.1f;
                line.Append((v.Length == 0 ? "." : v) + (red ? "!" : " ") + " ");
                // Notes are listed only for empty cells, with whitespace removed, as
                // col,row=digits.
                string n = Regex.Replace(notes[x, y].text ?? "", @"\s", "");
                if (v.Length == 0 && n.Length > 0) noteList.Add((x + 1) + "," + (y + 1) + "=" + n);
            }
            if (killer)
                line.Append("   " + string.Join(" ", Enumerable.Range(0, w).Select(x => cage[x, y].ToString())));
            o.AppendLine(line.ToString().TrimEnd());
        }
        if (killer) o.AppendLine("  sums: " + string.Join(" ", sums));
        if (noteList.Count > 0) o.AppendLine("  notes (col,row): " + string.Join(" ", noteList));

        // Number buttons are sorted by number. "*" marks a sprite that is exactly red and "+" one
        // that is exactly green. Erase is marked as selected when the selected number is 0.
        var buttons = Globals.menuGameplay.GetComponentsInChildren<NumberButton>()
            .OrderBy(b => b.number)
            .Select(b => "Button" + b.number + "(" + b.textNumber.text + (b.spriteButton.color == Color.red ? "*" : "")
                         + (b.spriteButton.color == Color.green ? "+" : "") + ")");
        o.AppendLine("  numbers: " + string.Join(" ", buttons) + " ButtonX(erase" + (gb.currentSelectedNumber == 0 ? "*" : "") + ")   (* selected, + all placed)");
    }

    /// <summary>
    /// Cage ids map to letters: 0 to 25 become a to z, 26 to 51 become A to Z, and higher ids cycle
    /// through digits. For example, id 27 gives B and id 63 gives 1.
    /// </summary>
    static char CageLetter(int id) => id < 26 ? (char)('a' + id) : id < 52 ? (char)('A' + id - 26) : (char)('0' + (id - 52) % 10);

    #endregion

    /// <summary>One line; tk2d colour codes dropped, the dimmed (ruled-out) parts marked with ~.</summary>
    static string Clean(string text) =>
        Regex.Replace(Regex.Replace(text ?? "", @"\^c777F", "~"), @"\^c[0-9A-Fa-f]{4}", "").Replace("\r", "").Replace("\n", " / ").Trim();
}
