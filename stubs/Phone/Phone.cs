// The stand-in phone: starts Haulier as Android does (MainApplication, then MainActivity.OnCreate), runs one command
// at a time on the app's main thread, waits until the app is idle or waits for an answer, and prints the screen.
using System.Text;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Toolkit.TextInputLayout;
using Device = StandIn.Device;

namespace StandIn;

/// <summary>
/// Each command that touches the UI is posted to Device.Loop and followed by WaitIdle, so the
/// returned text reflects the work the command set off. gps, network, permission and photo only
/// change Device state. Screen reads the tree inside Device.Loop.Send, then empties Device.Shown
/// under its lock.
/// </summary>
public sealed class Phone
{
    public Phone(string? dataDir = null, IEnumerable<(string Key, string Value)>? preferences = null)
    {
        dataDir ??= Directory.CreateTempSubdirectory("haulier-phone").FullName;
        Directory.CreateDirectory(dataDir);
        Device.Reset(dataDir);
        foreach (var (key, value) in preferences ?? [])
            Microsoft.Maui.Storage.Preferences.Set(key, value);
        OnMain(() =>
        {
            new Haulier.MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            new Haulier.MainActivity().Start();
        });
    }

    public string DataDir => Device.DataDir;

    void OnMain(Action action)
    {
        Device.Loop.Post(action);
        Device.Loop.WaitIdle();
    }

    /// <summary>Runs one command line and returns the screen that follows.</summary>
    public string Run(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var rest = words.Length > 1 ? words[1].Trim() : "";
        string? error = null;
        void Do(Action action) => OnMain(() => { try { action(); } catch (Exception e) { error = e.Message; } });

        if (Device.Nav.Alert != null && words.FirstOrDefault() is "tap" or "type" or "item" or "draw")
            return "! answer the alert first\n" + Screen();
        switch (words.FirstOrDefault())
        {
            case "tap": Do(() => Tap(rest)); break;
            case "type":
                var (name, text) = rest.StartsWith('"') ? (rest[1..rest.IndexOf('"', 1)], rest[(rest.IndexOf('"', 1) + 1)..].Trim()) : (rest.Split(' ', 2)[0], rest.Contains(' ') ? rest.Split(' ', 2)[1] : "");
                Do(() => Find<InputView>(v => v.StyleId == name || (v.Parent as SfTextInputLayout)?.Hint == name).Text = text);
                break;
            case "item": Do(() => Item(int.Parse(rest))); break;
            case "draw":
                // A drawing is always the same three fixed points, added to Lines at once rather
                // than traced by touch.
                Do(() => Find<DrawingView>(_ => true).Lines.Add(new DrawingLine { Points = { new(20, 20), new(200, 120), new(300, 40) } }));
                break;
            case "photo": Device.NextPhoto = rest; break;
            case "answer": Do(() => Device.Nav.Answer(rest)); break;
            case "back": Do(Device.Nav.Back); break;
            case "gps":
                var parts = rest.Split(' ');
                Device.Gps = rest == "off" ? null : (double.Parse(parts[0]), double.Parse(parts[1]));
                break;
            case "network": Device.Network = rest == "on"; break;
            case "permission": Device.LocationGranted = rest.EndsWith("granted"); break;
            case "wait": Device.Advance(TimeSpan.FromSeconds(double.Parse(rest))); break;
            case "screen": break;
            default: error = $"unknown command '{line}'"; break;
        }
        Device.Loop.WaitIdle();
        return (error == null ? "" : $"! {error}\n") + Screen();
    }

    static Page? TopPage => Device.Nav.Popups.Count > 0 ? Device.Nav.Popups[^1] : Device.Nav.Top;

    IEnumerable<Element> Visible(Element e)
    {
        if (e is VisualElement { IsVisible: false }) yield break;
        yield return e;
        var children = e is ItemsView items ? items.LogicalChildren.Where(c => !items.Rows.Contains(c)).Concat(items.Rows) : e.LogicalChildren;
        foreach (var child in children.ToList())
            foreach (var v in Visible(child)) yield return v;
    }

    T Find<T>(Func<T, bool> match) where T : Element
        => Visible(TopPage!).OfType<T>().FirstOrDefault(match) ?? throw new InvalidOperationException($"no such {typeof(T).Name} on the screen");

    /// <summary>
    /// The target is found by toolbar text, name, text or image source in tree order and gets
    /// SendClicked or SendTapped directly, with no position or hit test as a real touch would have.
    /// </summary>
    void Tap(string what)
    {
        if (TopPage!.ToolbarItems.FirstOrDefault(t => t.Text == what) is { } tool) { tool.Activate(); return; }
        foreach (var e in Visible(TopPage))
        {
            if (e is Button b && (b.StyleId == what || b.Text == what || b.Values.GetValueOrDefault("ImageSource") as string == what)) { b.SendClicked(); return; }
            if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap
                && (v.StyleId == what || (v as Label)?.Text == what || v.Values.GetValueOrDefault("Source") as string == what))
            {
                tap.SendTapped(v);
                return;
            }
        }
        throw new InvalidOperationException($"nothing to tap called '{what}'");
    }

    void Item(int n)
    {
        var list = Find<ItemsView>(l => l is not CollectionView || l.Values.GetValueOrDefault("SelectionMode") as string != "None");
        switch (list)
        {
            case ListView lv: lv.SendTapped(n - 1); break;
            case SfListView sf: sf.SendTapped(n - 1); break;
            case CollectionView cv: cv.SelectedItem = cv.Items[n - 1]; break;
        }
    }

    /// <summary>The top popup, modal or page, each visible element in tree order, then any alert and what was shown since.</summary>
    public string Screen()
    {
        var text = new StringBuilder();
        void Line(string line) => text.Append(line.ReplaceLineEndings(" ")).Append('\n');
        Device.Loop.Send(_ =>
        {
            var page = TopPage;
            if (page == null) { Line("(no page)"); return; }
            Line($"== {page.GetType().Name}{(page.Title is { } t ? ": " + t : "")} ==");
            var rows = Visible(page).OfType<ItemsView>().SelectMany(l => l.Rows).ToHashSet();
            foreach (var e in Visible(page))
            {
                if (rows.Contains(e)) { Line($"row {((ItemsView)e.Parent!).Rows.IndexOf((View)e) + 1}: {Row(e)}"); continue; }
                if (rows.Any(r => IsIn(e, r))) continue;
                var line = Describe(e);
                if (line != null) Line(line);
            }
            if (page.ToolbarItems.Count > 0) Line("toolbar: " + string.Join(" | ", page.ToolbarItems.Select(i => i.Text)));
            if (Device.Nav.Alert is { } alert)
                Line($"alert: {alert.Title}{(alert.Message == null ? "" : ": " + alert.Message)} {string.Join(" ", alert.Buttons.Select(b => $"[{b}]"))}");
        }, null);
        lock (Device.Shown)
        {
            foreach (var shown in Device.Shown) Line(shown);
            Device.Shown.Clear();
        }
        return text.ToString();
    }

    static bool IsIn(Element e, Element row)
    {
        for (var p = e.Parent; p != null; p = p.Parent) if (p == row) return true;
        return false;
    }

    static string Name(Element e) => e.StyleId == null ? "" : " " + e.StyleId;

    static string? Describe(Element e) => e switch
    {
        Label l => $"label{Name(l)}: {l.Text}",
        InputView i => $"{(i is Entry ? "entry" : "editor")}{Name(i)}{((i.Parent as SfTextInputLayout)?.Hint is { } h ? $" ({h})" : "")}: {i.Text}",
        Button b => $"button{Name(b)}: {b.Text ?? b.Values.GetValueOrDefault("ImageSource")}{(b.IsEnabled ? "" : " (disabled)")}",
        Microsoft.Maui.Controls.Image img => $"image{Name(img)}: {img.Values.GetValueOrDefault("Source")}",
        SfTextInputLayout { HasError: true } s => $"error: {s.ErrorText}",
        ProgressBar p => $"progress: {p.Values.GetValueOrDefault("Progress")}",
        DrawingView d => $"drawing{Name(d)}: {d.Lines.Count} lines",
        _ => null,
    };

    /// <summary>A list row: its texts, then the colours its bindings gave.</summary>
    string Row(Element row)
    {
        var all = Visible(row).ToList();
        var texts = all.Select(e => e switch { Label l => l.Text, Microsoft.Maui.Controls.Image i => i.Values.GetValueOrDefault("Source")?.ToString(), _ => null })
            .Where(t => !string.IsNullOrEmpty(t));
        var colours = all.SelectMany(e => e.Bindings.Keys.Where(k => e.Values.GetValueOrDefault(k) is Color).Select(k => $"{k}={((Color)e.Values[k]!).ToArgbHex()}"));
        return string.Join(" | ", texts) + (colours.Any() ? $" ({string.Join(", ", colours.Distinct())})" : "");
    }
}
