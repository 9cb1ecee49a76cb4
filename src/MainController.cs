/*
 * Builds and drives the main window of the cleanup tool. The window layout is loaded from embedded
 * XAML, and its lists are bound to observable collections. Each button, tile and row toggle is
 * wired to a handler on this controller. A scan fills the collections from background tasks, and
 * the clean and remove actions follow one path: confirm in the in-window overlay dialog, get a
 * restore point, do the work off the UI thread, re-measure and record history. The shared flags
 * busy and scanned control what is enabled and visible. UpdateAll rebuilds every summary from the
 * collections after any change. Create must run first, because every element lookup goes through
 * the window it loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Markup;
namespace Sweepwise {
public class MainController {
    Window win;
    State state;
    /// <summary>
    /// restoreDone is set once a restore point was made or kept, so later actions in the same
    /// session skip that step; busy blocks a second scan or action and stops the window from
    /// closing.
    /// </summary>
    bool admin, demo, scanned, busy, restoreDone;
    /// <summary>
    /// Pending result of the overlay dialog: Ask creates it, and CloseDialog completes it with true
    /// for the OK button and false for Cancel.
    /// </summary>
    TaskCompletionSource<bool> dialog;
    readonly ObservableCollection<JunkCategory> junk = new ObservableCollection<JunkCategory>();
    readonly ObservableCollection<AppItem> apps = new ObservableCollection<AppItem>();
    readonly ObservableCollection<StartupItem> startup = new ObservableCollection<StartupItem>();
    readonly ObservableCollection<TweakItem> privacy = new ObservableCollection<TweakItem>(), perf = new ObservableCollection<TweakItem>();
    readonly ObservableCollection<HistoryView> history = new ObservableCollection<HistoryView>();
    /// <summary>
    /// Each name n must have matching elements "Nav"+n and "Page"+n in the XAML, or F throws during
    /// Create or ShowPage.
    /// </summary>
    static readonly string[] Pages = {"Overview","Junk","Apps","Startup","Tweaks","History"};

    /// <summary>
    /// Looks up a named element in the loaded window and casts it to T. A missing name or a wrong
    /// element type throws at once instead of giving a null that fails later.
    /// </summary>
    T F<T>(string name) where T : class { var o = win.FindName(name) as T; if (o == null) throw new InvalidOperationException("Missing UI element: " + name); return o; }

    /// <summary>
    /// Demo mode counts as admin and uses a fresh State marked DoNotSave instead of the stored one.
    /// The navigation handlers must be wired before NavOverview is checked, because checking it is
    /// what shows the first page.
    /// </summary>
    public Window Create(bool demoMode) {
        demo = demoMode;
        admin = demo || Sys.CheckAdmin();
        Sys.Admin = admin;
        state = demo ? new State{DoNotSave=true} : State.Load();
        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Sweepwise.MainWindow.xaml");
        // The try/finally disposes the resource stream even when parsing the XAML throws.
        try { win = (Window)XamlReader.Load(stream); } finally { if (stream != null) stream.Dispose(); }
        F<ItemsControl>("JunkList").ItemsSource = junk;
        F<ItemsControl>("AppsList").ItemsSource = apps;
        F<ItemsControl>("StartupList").ItemsSource = startup;
        F<ItemsControl>("PrivacyList").ItemsSource = privacy;
        F<ItemsControl>("PerfList").ItemsSource = perf;
        F<ItemsControl>("HistoryList").ItemsSource = history;
        // Only a radio button's Checked event switches pages, so Go navigates by checking the
        // matching radio button.
        foreach (var p in Pages) { var page = p; F<RadioButton>("Nav"+p).Checked += (o,e)=> ShowPage(page); }
        F<Button>("ScanBtn").Click += OnScanClick;
        // The main scan button and each page's scan button all run the same full scan.
        foreach (var b in new[]{"ScanJunk","ScanApps","ScanStartup","ScanTweaks"}) F<Button>(b).Click += OnScanClick;
        F<Button>("TileJunk").Click += (o,e)=>Go("Junk");
        F<Button>("TileApps").Click += (o,e)=>Go("Apps");
        F<Button>("TileStartup").Click += (o,e)=>Go("Startup");
        F<Button>("TileTweaks").Click += (o,e)=>Go("Tweaks");
        F<Button>("JunkCleanBtn").Click += OnCleanJunk;
        F<Button>("AppsRemoveBtn").Click += OnRemoveApps;
        // Handlers on the list catch Click events bubbling up from the toggles inside each
        // templated row; the handler finds the row's item through the toggle's DataContext.
        F<ItemsControl>("StartupList").AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnStartupToggle));
        F<ItemsControl>("PrivacyList").AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnTweakToggle));
        F<ItemsControl>("PerfList").AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnTweakToggle));
        F<Button>("DlgOk").Click += (o,e)=>CloseDialog(true);
        F<Button>("DlgCancel").Click += (o,e)=>CloseDialog(false);
        F<Button>("ElevateBtn").Click += (o,e)=>RestartAsAdmin();
        F<Button>("RestoreBtn").Click += (o,e)=>OpenSystemRestore();
        // Runs once the window has its native handle, which title bar styling needs.
        win.SourceInitialized += (o,e)=> Native.StyleTitleBar(win);
        // Refuses to close while a scan or change is running, so background work is not cut off
        // halfway.
        win.Closing += (o,e)=>{ if(busy) e.Cancel = true; };
        F<TextBlock>("VersionText").Text = "Version 1.0.0";
        F<TextBlock>("AdminText").Text = admin ? "Administrator mode" : "Limited mode";
        F<TextBlock>("AdminSub").Text = admin ? "All tools available" : "Some tools need admin rights";
        F<Button>("ElevateBtn").Visibility = admin ? Visibility.Collapsed : Visibility.Visible;
        // Stored history is oldest first, because AddHistory appends; it is reversed so the list
        // shows newest first, matching the Insert(0) in AddHistory.
        foreach (var h in state.History.AsEnumerable().Reverse()) history.Add(ToView(h));
        UpdateSystemInfo();
        F<RadioButton>("NavOverview").IsChecked = true;
        UpdateAll();
        return win;
    }

    /// <summary>
    /// Shows only the named page and collapses all the others.
    /// </summary>
    void ShowPage(string page) { foreach (var p in Pages) F<FrameworkElement>("Page"+p).Visibility = p==page ? Visibility.Visible : Visibility.Collapsed; }
    void Go(string page) { F<RadioButton>("Nav"+page).IsChecked = true; }

    async void OnScanClick(object sender, RoutedEventArgs e) { await RunScan(); }

    /// <summary>
    /// Measures everything without changing anything. Progress has one step per junk category plus
    /// three for apps, startup and tweaks. With 7 categories, total is 10 and each step adds 10%.
    /// Each await resumes on the UI thread, so the status and bar updates between steps are safe.
    /// </summary>
    async Task RunScan() {
        if (busy) return;
        SetBusy(true);
        // Switches to Overview, where the progress bar and status text are shown.
        Go("Overview");
        var bar = F<ProgressBar>("ScanProgress");
        var status = F<TextBlock>("ScanStatus");
        bar.Value = 0;
        bar.Visibility = Visibility.Visible;
        var sw = Stopwatch.StartNew();
        try {
            var cats = Junk.Catalog(admin);
            int total = cats.Count + 3, step = 0;
            foreach (var cat in cats) {
                status.Text = "Measuring " + cat.Name.ToLower(CultureInfo.CurrentCulture) + "…";
                // Passing false makes Process only measure the category; cleaning passes true.
                var stats = await Task.Run(() => Junk.Process(cat, false));
                cat.Files = stats.Files; cat.Bytes = stats.Bytes; cat.Scanned = true;
                // Starts a category selected only if it is available, not marked caution, and has
                // something to clear.
                cat.Selected = cat.Available && !cat.Caution && cat.Bytes > 0;
                bar.Value = ++step * 100.0 / total;
            }
            // The old rows are replaced only after every category was measured, so a failure
            // during measuring leaves the previous results in place. Subscribing to each row lets
            // selection clicks refresh the totals.
            junk.Clear();
            foreach (var c in cats) { c.PropertyChanged += OnRowChanged; junk.Add(c); }
            status.Text = "Checking installed apps…";
            var found = await Task.Run(() => Apps.Scan());
            apps.Clear();
            // Apps marked Caution start unselected, so they are removed only when the user ticks
            // them.
            foreach (var a in found) { a.Selected = !a.Caution; a.PropertyChanged += OnRowChanged; apps.Add(a); }
            bar.Value = ++step * 100.0 / total;
            status.Text = "Checking startup programs…";
            var st = await Task.Run(() => Startup.Scan(admin));
            startup.Clear();
            foreach (var s in st) startup.Add(s);
            bar.Value = ++step * 100.0 / total;
            status.Text = "Checking privacy and speed settings…";
            var tw = await Task.Run(() => Tweaks.Catalog(admin));
            privacy.Clear(); perf.Clear();
            // Any tweak whose Category is not "Privacy" goes to the speed list.
            foreach (var t in tw) (t.Category=="Privacy" ? privacy : perf).Add(t);
            bar.Value = 100;
            // scanned becomes true only when every step finished. An exception jumps to the catch
            // and leaves it unchanged.
            scanned = true;
            status.Text = "Done in " + sw.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.CurrentCulture) + " s. Nothing was changed.";
        } catch (Exception ex) { status.Text = "The scan stopped: " + ex.Message; }
        finally { bar.Visibility = Visibility.Hidden; SetBusy(false); UpdateAll(); }
    }

    /// <summary>
    /// Only selection changes affect the totals and buttons, so other property changes are ignored.
    /// </summary>
    void OnRowChanged(object sender, PropertyChangedEventArgs e) { if (e.PropertyName == "Selected") UpdateAll(); }

    /// <summary>
    /// Clean flow: confirm, restore point, clean each selected category, re-measure, record
    /// history, then report. In demo mode the measured size is reported as freed and the rows drop
    /// to zero.
    /// </summary>
    async void OnCleanJunk(object sender, RoutedEventArgs e) {
        var sel = junk.Where(c => c.Selected && c.Available).ToList();
        if (sel.Count == 0 || busy) return;
        // The prompt shows the size from the last scan, but the result reports what Process
        // actually freed.
        long total = sel.Sum(c => c.Bytes);
        var list = string.Join(", ", sel.Select(c => c.Name));
        if (!await Ask("Clean " + Sys.FormatBytes(total) + " of junk?",
            "This clears: " + list + ".\n\nSweepwise makes a restore point first. Files in use are skipped, and your personal files are never touched.",
            "Clean now", "Cancel")) return;
        // Declining the restore-point prompt stops here, before anything is deleted.
        if (!await EnsureRestorePoint()) return;
        long freed = 0; int skipped = 0;
        SetBusy(true);
        try {
            foreach (var cat in sel) {
                ShowBusy("Cleaning…", cat.Name);
                CleanStats s = demo
                    ? new CleanStats { Bytes = cat.Bytes }
                    : await Task.Run(() => Junk.Process(cat, true));
                freed += s.Bytes; skipped += s.Skipped;
            }
            ShowBusy("Checking what's left…", "Almost done.");
            // Re-measures so each row shows what is left, such as files in use, and clears its
            // selection.
            foreach (var cat in sel) {
                var s = demo ? new CleanStats() : await Task.Run(() => Junk.Process(cat, false));
                cat.Bytes = s.Bytes; cat.Files = s.Files; cat.Selected = false;
            }
            // Adds to the lifetime total; AddHistory saves the state right after, which stores
            // this total too.
            state.TotalFreed += freed;
            AddHistory("Cleaned " + Sys.FormatBytes(freed) + " of junk: " + list);
        } finally { HideOverlay(); SetBusy(false); UpdateSystemInfo(); UpdateAll(); }
        // Shown only after the busy overlay is hidden, because this dialog reuses the same
        // overlay.
        await Ask("Freed " + Sys.FormatBytes(freed),
            skipped > 0 ? skipped + " files were skipped because Windows or an app is still using them. That's normal." : "All the selected junk is gone.",
            "Done", null);
    }

    async void OnRemoveApps(object sender, RoutedEventArgs e) {
        var sel = apps.Where(a => a.Selected).ToList();
        if (sel.Count == 0 || busy) return;
        var list = string.Join(", ", sel.Select(a => a.Name));
        if (!await Ask("Remove " + sel.Count + (sel.Count==1 ? " app?" : " apps?"),
            list + ".\n\nYou can reinstall any of them from the Microsoft Store later.", "Remove", "Cancel")) return;
        if (!await EnsureRestorePoint()) return;
        // Maps an app name to the reason it wasn't removed. It stays empty in demo mode.
        Dictionary<string,string> errors = new Dictionary<string,string>();
        SetBusy(true);
        ShowBusy("Removing apps…", "This can take a minute.");
        try {
            if (!demo) errors = await Task.Run(() => Apps.Remove(sel));
            List<string> removed;
            if (!demo) {
                // Rescans instead of trusting the result of the removal, so the list shows what is
                // really still installed.
                var fresh = await Task.Run(() => Apps.Scan());
                apps.Clear();
                foreach (var a in fresh) { a.Selected = false; a.PropertyChanged += OnRowChanged; apps.Add(a); }
                // An app counts as removed when it was selected and has no entry in errors.
                removed = sel.Where(a => !errors.ContainsKey(a.Name)).Select(a => a.Name).ToList();
            } else {
                // Demo mode just drops the selected rows. errors is empty there, so every selected
                // app counts as removed.
                var keep = apps.Where(a => !a.Selected).ToList();
                apps.Clear();
                foreach (var a in keep) { a.Selected = false; a.PropertyChanged += OnRowChanged; apps.Add(a); }
                removed = sel.Where(a => !errors.ContainsKey(a.Name)).Select(a => a.Name).ToList();
            }
            if (removed.Count > 0) AddHistory("Removed " + removed.Count + (removed.Count==1 ? " app: " : " apps: ") + string.Join(", ", removed));
        } catch (Exception ex) { errors["Sweepwise"] = ex.Message; }
        finally { HideOverlay(); SetBusy(false); UpdateAll(); }
        // Any entry, including an exception stored under the key "Sweepwise", shows the failure
        // dialog with one "name: message" line per entry.
        if (errors.Count == 0)
            await Ask("Apps removed", "Done. Reinstall any of them from the Microsoft Store if you change your mind.", "Done", null);
        else
            await Ask("Some apps weren't removed", string.Join("\n", errors.Select(kv => kv.Key + ": " + kv.Value)), "OK", null);
    }

    /// <summary>
    /// item.Enabled at this point is taken as the state the user just chose, and it is applied to
    /// the system unless in demo mode.
    /// </summary>
    void OnStartupToggle(object sender, RoutedEventArgs e) {
        var cb = e.OriginalSource as ToggleButton;
        var item = cb == null ? null : cb.DataContext as StartupItem;
        if (item == null) return;
        bool on = item.Enabled;
        try {
            if (!demo) Startup.SetEnabled(item, on);
            AddHistory((on ? "Turned on " : "Turned off ") + item.Name + " at startup");
        } catch (Exception ex) {
            // On failure the flag is flipped back, so the switch matches the unchanged system, and
            // the error is shown without waiting for the user.
            item.Enabled = !on;
            Message("Couldn't change " + item.Name, ex.Message);
        }
        UpdateAll();
    }

    /// <summary>
    /// Same pattern as the startup toggle. After applying or reverting, Applied is re-read from the
    /// system, so the switch shows the real outcome. state is saved on success and on failure.
    /// </summary>
    void OnTweakToggle(object sender, RoutedEventArgs e) {
        var cb = e.OriginalSource as ToggleButton;
        var item = cb == null ? null : cb.DataContext as TweakItem;
        if (item == null) return;
        bool on = item.Applied;
        try {
            if (!demo) {
                if (on) Tweaks.Apply(item, state); else Tweaks.Revert(item, state);
                item.Applied = Tweaks.IsApplied(item);
            }
            AddHistory((on ? "Switched on: " : "Put back: ") + item.Title);
        } catch (Exception ex) {
            item.Applied = !on;
            Message("Couldn't change that setting", ex.Message);
        }
        state.Save();
        UpdateAll();
    }

    /// <summary>
    /// Returns true when the caller may go ahead. Demo mode, or a point made earlier this session,
    /// skips the step. Without admin rights, and after a failure, the user chooses whether to
    /// continue.
    /// </summary>
    async Task<bool> EnsureRestorePoint() {
        if (restoreDone || demo) return true;
        if (!admin) {
            return await Ask("No restore point",
                "Only administrators can make restore points. Restart Sweepwise as administrator to get one, or continue without it.",
                "Continue anyway", "Cancel");
        }
        SetBusy(true);
        ShowBusy("Making a restore point…", "This lets you roll Windows back if anything goes wrong. It can take up to a minute.");
        RestoreResult r;
        // The finally hides the overlay and clears busy even if Create throws; the exception still
        // reaches the caller.
        try { r = await Task.Run(() => RestorePoint.Create()); }
        finally { HideOverlay(); SetBusy(false); }
        if (r.Ok) {
            restoreDone = true;
            // Recent means Windows already had a restore point from the last 24 hours and it was
            // kept.
            AddHistory(r.Recent ? "Kept the restore point Windows made in the last 24 hours" : "Made a restore point");
            return true;
        }
        return await Ask("Couldn't make a restore point",
            "Windows said: " + r.Message + "\n\nSystem Protection might be turned off for this drive. You can continue without a restore point, or cancel.",
            "Continue anyway", "Cancel");
    }

    void OpenSystemRestore() {
        try {
            // Starts System Restore from the Windows system directory; any start failure is shown
            // as a message.
            var path = Path.Combine(Environment.SystemDirectory, "rstrui.exe");
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        } catch (Exception ex) { Message("Couldn't open System Restore", ex.Message); }
    }

    void RestartAsAdmin() {
        try {
            // The "runas" verb asks Windows for elevation. If the user declines, Process.Start
            // throws Win32Exception, which is ignored, and the app keeps running without admin
            // rights. Shutdown runs only after the new process started.
            Process.Start(new ProcessStartInfo(Assembly.GetExecutingAssembly().Location) { UseShellExecute = true, Verb = "runas" });
            System.Windows.Application.Current.Shutdown();
        } catch (System.ComponentModel.Win32Exception) { }
    }

    /// <summary>
    /// Times are stored as UTC round-trip strings. RoundtripKind keeps them as UTC so ToLocalTime
    /// shifts them correctly. Text that won't parse is shown as it is.
    /// </summary>
    static HistoryView ToView(HistoryEntry h) {
        DateTime when;
        var text = DateTime.TryParse(h.Time, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out when)
            ? when.ToLocalTime().ToString("MMM d, yyyy  ·  HH:mm", CultureInfo.CurrentCulture)
            : h.Time;
        return new HistoryView { When = text, Text = h.Text };
    }

    void AddHistory(string text) {
        // The "o" format with the invariant culture gives a culture-independent UTC timestamp that
        // ToView can parse back.
        var entry = new HistoryEntry { Time = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), Text = text };
        state.History.Add(entry);
        // Only the saved list is capped: past 500 entries the oldest is dropped.
        if (state.History.Count > 500) state.History.RemoveAt(0);
        state.Save();
        // The newest entry goes to the top of the on-screen list.
        history.Insert(0, ToView(entry));
        UpdateAll();
    }

    /// <summary>
    /// Reuses the overlay as a modal dialog: buttons shown, spinner hidden. The returned task
    /// completes when CloseDialog runs. A null cancel hides the second button, giving a plain
    /// notice.
    /// </summary>
    Task<bool> Ask(string title, string body, string ok, string cancel) {
        F<TextBlock>("DlgTitle").Text = title;
        F<TextBlock>("DlgBody").Text = body;
        F<Button>("DlgOk").Content = ok;
        F<Button>("DlgCancel").Content = cancel ?? "";
        F<Button>("DlgCancel").Visibility = cancel == null ? Visibility.Collapsed : Visibility.Visible;
        F<FrameworkElement>("DlgButtons").Visibility = Visibility.Visible;
        F<FrameworkElement>("DlgProgress").Visibility = Visibility.Collapsed;
        F<FrameworkElement>("Overlay").Visibility = Visibility.Visible;
        dialog = new TaskCompletionSource<bool>();
        return dialog.Task;
    }

    /// <summary>
    /// Shows a one-button notice without waiting for it to close.
    /// </summary>
    void Message(string title, string body) { Ask(title, body, "OK", null); }

    /// <summary>
    /// Fills the same overlay with a spinner and no buttons, so the user can't dismiss it. It
    /// creates no dialog task and stays until HideOverlay.
    /// </summary>
    void ShowBusy(string title, string body) {
        F<TextBlock>("DlgTitle").Text = title;
        F<TextBlock>("DlgBody").Text = body;
        F<FrameworkElement>("DlgButtons").Visibility = Visibility.Collapsed;
        F<FrameworkElement>("DlgProgress").Visibility = Visibility.Visible;
        F<FrameworkElement>("Overlay").Visibility = Visibility.Visible;
    }

    void HideOverlay() { F<FrameworkElement>("Overlay").Visibility = Visibility.Collapsed; }
    /// <summary>
    /// dialog is cleared before the result is set, so code that resumes and calls Ask again gets
    /// its own source, which this method won't then wipe.
    /// </summary>
    void CloseDialog(bool result) { HideOverlay(); var d = dialog; dialog = null; if (d != null) d.TrySetResult(result); }

    /// <summary>
    /// The scan button text has three states: working, first scan, or scan again after results
    /// exist.
    /// </summary>
    void SetBusy(bool value) {
        busy = value;
        F<Button>("ScanBtn").IsEnabled = !value;
        F<TextBlock>("ScanBtnText").Text = value ? "Working…" : (scanned ? "Scan again" : "Scan my PC");
        UpdateAll();
    }

    /// <summary>
    /// The lifetime total is always refreshed. In demo mode the Windows and disk fields keep the
    /// values set by LoadDemo. Used space is (total - free) / total × 100, so 476 GB with 86.4 GB
    /// free gives about 81.8. Any error reading the drive leaves the old text.
    /// </summary>
    void UpdateSystemInfo() {
        F<TextBlock>("FreedText").Text = Sys.FormatBytes(state.TotalFreed);
        if (demo) return;
        F<TextBlock>("SysWindows").Text = Sys.WindowsDescription();
        try {
            // The drive is the root of the Windows system directory, for example "C:\"; TrimEnd
            // turns that into "C:".
            var d = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
            F<TextBlock>("DiskLabel").Text = "DISK " + d.Name.TrimEnd('\\');
            F<TextBlock>("DiskText").Text = Sys.FormatBytes(d.AvailableFreeSpace) + " free of " + Sys.FormatBytes(d.TotalSize);
            F<ProgressBar>("DiskBar").Value = 100.0 * (d.TotalSize - d.AvailableFreeSpace) / d.TotalSize;
        } catch { }
    }

    /// <summary>
    /// Rebuilds every count, badge, button state and tile from the collections. It is safe to call
    /// any number of times, and it does nothing before the window is loaded.
    /// </summary>
    void UpdateAll() {
        if (win == null) return;
        var res = scanned ? Visibility.Visible : Visibility.Collapsed;
        var none = scanned ? Visibility.Collapsed : Visibility.Visible;
        foreach (var p in new[]{"Junk","Apps","Startup","Tweaks"}) {
            F<FrameworkElement>(p+"Scroll").Visibility = res;
            F<FrameworkElement>(p+"Empty").Visibility = none;
        }
        // Counts all available junk, selected or not. This figure feeds the badge and the overview
        // tile.
        long junkAvail = junk.Where(c => c.Available).Sum(c => c.Bytes);
        var sel = junk.Where(c => c.Selected && c.Available).ToList();
        long selBytes = sel.Sum(c => c.Bytes);
        F<TextBlock>("JunkSelected").Text = sel.Count == 0 ? "Nothing selected" :
            Sys.FormatBytes(selBytes) + " selected in " + sel.Count + (sel.Count==1 ? " category" : " categories");
        F<Button>("JunkCleanBtn").IsEnabled = scanned && !busy && sel.Count > 0;
        F<TextBlock>("BadgeJunk").Text = scanned ? Sys.FormatBytes(junkAvail) : "";
        int selAp = apps.Count(a => a.Selected);
        F<TextBlock>("AppsSelected").Text = selAp == 0 ? "Nothing selected" : selAp + (selAp==1 ? " app selected" : " apps selected");
        F<Button>("AppsRemoveBtn").IsEnabled = scanned && !busy && selAp > 0;
        F<FrameworkElement>("AppsNone").Visibility = scanned && apps.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        F<TextBlock>("BadgeApps").Text = scanned ? apps.Count.ToString(CultureInfo.CurrentCulture) : "";
        int on = startup.Count(s => s.Enabled);
        F<TextBlock>("StartupSummary").Text = on + " of " + startup.Count + " programs start with Windows";
        F<FrameworkElement>("StartupNone").Visibility = scanned && startup.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        F<TextBlock>("BadgeStartup").Text = scanned ? on.ToString(CultureInfo.CurrentCulture) : "";
        var all = privacy.Concat(perf).ToList();
        // avail counts settings that are off but can be changed, shown as "worth changing".
        int applied = all.Count(t => t.Applied), avail = all.Count(t => !t.Applied && t.CanChange);
        F<TextBlock>("TweaksSummary").Text = applied + " of " + all.Count + " switched on";
        F<TextBlock>("BadgeTweaks").Text = scanned ? avail.ToString(CultureInfo.CurrentCulture) : "";
        F<FrameworkElement>("HistoryNone").Visibility = history.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // The overview tiles are filled only after a scan; before that they keep their XAML text.
        if (scanned) {
            F<TextBlock>("OvTitle").Text = "Here's what we found.";
            F<TextBlock>("OvSub").Text = "Open any card to review it. Nothing changes until you choose.";
            F<TextBlock>("TileJunkValue").Text = Sys.FormatBytes(junkAvail);
            F<TextBlock>("TileJunkCaption").Text = "can be cleared from " + junk.Count(c => c.Available && c.Bytes>0) + " places";
            F<TextBlock>("TileAppsValue").Text = apps.Count.ToString(CultureInfo.CurrentCulture);
            F<TextBlock>("TileAppsCaption").Text = apps.Count==1 ? "preinstalled app you may not need" : "preinstalled apps you may not need";
            F<TextBlock>("TileStartupValue").Text = on.ToString(CultureInfo.CurrentCulture);
            F<TextBlock>("TileStartupCaption").Text = on==1 ? "program starts with Windows" : "programs start with Windows";
            F<TextBlock>("TileTweaksValue").Text = avail.ToString(CultureInfo.CurrentCulture);
            F<TextBlock>("TileTweaksCaption").Text = avail==1 ? "setting worth changing" : "settings worth changing";
        }
    }

    /// <summary>
    /// Fills the window with fixed sample data without touching the system, apart from reading the
    /// junk and tweak catalogs. Must run after Create. Sizes are looked up by category Id, and an
    /// Id not in the table gets 0. For example, (long)(2.4 * GB) truncates to 2576980377 bytes.
    /// </summary>
    public void LoadDemo() {
        const long GB = 1024L * 1024 * 1024, MB = 1024L * 1024;
        var sample = Junk.Catalog(true);
        var sizes = new Dictionary<string,long> {
            {"temp",(long)(2.4*GB)},{"wintemp",640*MB},{"update",(long)(1.1*GB)},{"browser",860*MB},
            {"dumps",312*MB},{"thumbs",148*MB},{"recycle",(long)(1.7*GB)}
        };
        // Unlike a real scan, demo selection ignores Available and size and only skips categories
        // marked caution.
        foreach (var c in sample) { c.Bytes = sizes.ContainsKey(c.Id) ? sizes[c.Id] : 0; c.Scanned = true; c.Selected = !c.Caution; c.PropertyChanged += OnRowChanged; junk.Add(c); }
        var apSample = new[]{
            new AppItem{Name="Clipchamp",Description="Video editor that works best online."},
            new AppItem{Name="Microsoft News",Description="News headlines app with ads."},
            new AppItem{Name="Solitaire & Casual Games",Description="Card games with ads and an optional subscription."},
            new AppItem{Name="Tips",Description="Windows tips and tutorials."},
            new AppItem{Name="Feedback Hub",Description="Sends feedback and bug reports to Microsoft."},
            new AppItem{Name="Microsoft 365 app",Description="A launcher that promotes Microsoft 365. Installed Office apps keep working without it."},
            new AppItem{Name="Weather",Description="MSN Weather app. The weather on your taskbar is separate."},
            new AppItem{Name="Xbox",Description="Xbox app for PC Game Pass. Keep it if you play PC games.",Caution=true,Note="Check first"},
            new AppItem{Name="Phone Link",Description="Connects your phone to your PC.",Caution=true,Note="Check first"}
        };
        foreach (var a in apSample) { a.Selected = !a.Caution; a.PropertyChanged += OnRowChanged; apps.Add(a); }
        var su = new[]{
            new StartupItem{Name="Microsoft OneDrive",Detail="Microsoft Corporation  ·  OneDrive.exe /background",Note="Just you",Enabled=true,CanChange=true},
            new StartupItem{Name="Spotify",Detail="Spotify AB  ·  Spotify.exe --autostart --minimized",Note="Just you",Enabled=true,CanChange=true},
            new StartupItem{Name="Steam Client Bootstrapper",Detail="Valve Corporation  ·  steam.exe -silent",Note="Just you",Enabled=true,CanChange=true},
            new StartupItem{Name="Microsoft Teams",Detail="Microsoft Corporation  ·  ms-teams.exe msteams:system-initiated",Note="Just you",Enabled=true,CanChange=true},
            new StartupItem{Name="Realtek HD Audio Manager",Detail="Realtek Semiconductor  ·  RtkAudUService64.exe -background",Note="All users",Enabled=true,CanChange=true},
            new StartupItem{Name="Adobe Updater Startup Utility",Detail="Adobe Inc.  ·  AdobeUpdateStartupUtility.exe",Note="All users",Enabled=false,CanChange=true}
        };
        foreach (var s in su) startup.Add(s);
        // Only the "adid" and "transparency" settings start switched on. Every tweak is made
        // changeable, and power-plan notes are cleared.
        foreach (var t in Tweaks.Catalog(true)) { t.Applied = t.Id=="adid" || t.Id=="transparency"; t.CanChange=true; if (t.IsPowerPlan) t.Note=null; (t.Category=="Privacy"?privacy:perf).Add(t); }
        scanned = true;
        // The fixed texts below are not overwritten later, because UpdateSystemInfo returns early
        // in demo mode.
        state.TotalFreed = 0;
        F<TextBlock>("ScanStatus").Text = "Done in 4.2 s. Nothing was changed.";
        F<TextBlock>("ScanBtnText").Text = "Scan again";
        F<TextBlock>("SysWindows").Text = "Windows 11 24H2";
        F<TextBlock>("DiskLabel").Text = "DISK C:";
        F<TextBlock>("DiskText").Text = "86.4 GB free of 476 GB";
        F<ProgressBar>("DiskBar").Value = 82;
        F<TextBlock>("FreedText").Text = "0 B";
        UpdateAll();
    }

    /// <summary>
    /// Saves a PNG of one page and closes. The window opens far off-screen without focus or a
    /// taskbar button. It must be called before the window is shown, because it waits for the first
    /// ContentRendered.
    /// </summary>
    public void ScreenshotAndClose(string path, string page, bool scanFirst) {
        win.WindowStartupLocation = WindowStartupLocation.Manual;
        win.Left = -20000; win.Top = -20000;
        win.ShowActivated = false;
        win.ShowInTaskbar = false;
        Go(page);
        win.ContentRendered += async (s, e) => {
            // A scan switches to Overview, so the requested page is selected again afterwards.
            if (scanFirst) { await RunScan(); Go(page); }
            // ApplicationIdle runs the capture only after pending layout and rendering for the
            // page switch are done.
            await win.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => {
                var root = (FrameworkElement)win.Content;
                // Renders at twice the size and 192 DPI (twice 96), so a 1200×800 window gives a
                // 2400×1600 image.
                var bmp = new RenderTargetBitmap((int)(root.ActualWidth*2), (int)(root.ActualHeight*2), 192, 192, PixelFormats.Pbgra32);
                bmp.Render(root);
                var enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bmp));
                using (var fs = File.Create(path)) enc.Save(fs);
                // Closing works here because RunScan's finally has already cleared busy.
                win.Close();
            }));
        };
    }
}
}
