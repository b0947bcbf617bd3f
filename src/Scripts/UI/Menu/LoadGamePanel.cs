/*
 * Lists the .bin files in the save folder as selectable rows, newest first, and lets the player
 * load one whose save version matches the current one. Showing the panel rebuilds the list from
 * disk. Each row reads its file once to get the version, the data offset, the pipe length and the
 * playtime. Selecting a row stores its file name and compatibility in shared fields; the Load
 * button reads them.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine.UIElements;

/// <summary>
/// Full-screen panel listing save files from the saves folder, sorted by last-modified.
/// </summary>
public class LoadGamePanel : MenuViewPanel
{
    VisualElement list;
    Button loadButton;
    Label errorLabel;

    /// <summary>
    /// Holds the file name with extension but no folder path. Null means nothing is selected.
    /// </summary>
    string selectedFile;
    /// <summary>
    /// Kept in step with the Load button's enabled state; both are set together in SelectItem and
    /// RefreshList.
    /// </summary>
    bool selectedFileCompatible = false;

    public LoadGamePanel()
    {
        AddToClassList("menu-view-panel--load-game");

        var title = new Label("Load Game");
        title.AddToClassList("load-game-title");
        Add(title);

        var listScroll = new ScrollView(ScrollViewMode.Vertical);
        listScroll.AddToClassList("load-game-list");
        Add(listScroll);
        // Rows go into the ScrollView's content container so they scroll while the action bar
        // stays fixed.
        list = listScroll.contentContainer;

        // Bottom bar — version + load button, always visible regardless of scroll
        var actionBar = new VisualElement();
        actionBar.AddToClassList("load-game-action-bar");
        Add(actionBar);

        var versionRow = new VisualElement();
        versionRow.AddToClassList("load-game-version-info");
        actionBar.Add(versionRow);

        var versionLabel = new Label($"Current version: v{Constants.saveVersion}");
        versionLabel.AddToClassList("load-game-version-label");
        versionRow.Add(versionLabel);

        errorLabel = new Label("");
        errorLabel.AddToClassList("load-game-error-label");
        versionRow.Add(errorLabel);

        loadButton = new Button(OnLoad) { text = "Load" };
        actionBar.Add(loadButton);
        // Disabled until a compatible row is selected.
        loadButton.SetEnabled(false);
    }

    public override void Show()
    {
        base.Show();
        // Rebuilds on every Show, so files added or deleted since the last visit appear.
        RefreshList();
    }

    public void RefreshList()
    {
        // Clears the selection along with the rows so a stale file name cannot be loaded after the
        // list changes.
        list.Clear();
        selectedFile = null;
        selectedFileCompatible = false;
        loadButton.SetEnabled(false);
        errorLabel.text = "";

        string folder = Constants.saveGameFolder;
        FileInfo[] files = Array.Empty<FileInfo>();
        // A missing folder leaves the array empty, so the empty-state label is shown instead of an
        // exception.
        if (Directory.Exists(folder))
            files = new DirectoryInfo(folder).GetFiles("*.bin")
                                             .OrderByDescending(f => f.LastWriteTime)
                                             .ToArray();

        if (files.Length == 0)
        {
            var empty = new Label("No save files found.");
            empty.AddToClassList("load-game-empty");
            list.Add(empty);
            return;
        }

        foreach (var file in files)
            AddItem(file);
    }

    // ── Playtime ─────────────────────────────────────────────────────────────

    static unsafe string ReadPlaytime(byte[] bytes, int dataOffset, int version)
    {
        try
        {
            // Current-version saves are read through the WorldData layout. Other versions read a
            // UInt64 at offset +8. Either way the value is divided by 60 before formatting, so
            // 216000 gives 3600.
            ulong ticks;
            if (version == Constants.saveVersion)
            {
                // The length check keeps the struct cast inside the array. A short file shows a
                // dash instead of a playtime.
                if (bytes.Length < dataOffset + sizeof(WorldData)) return "—";
                // Pins the array so the pointer stays valid while the struct is read.
                fixed (byte* ptr = bytes)
                {
                    WorldData* d = (WorldData*)(ptr + dataOffset);
                    ticks = d->currentTick;
                }
            }
            else
            {
                if (bytes.Length < dataOffset + 16) return "—";
                ticks = System.BitConverter.ToUInt64(bytes, dataOffset + 8);
            }
            return Utils.formatSecondsAsTime(ticks / 60d);
        }
        catch (System.Exception) { return "—"; }
    }

    static unsafe int ReadPipeMetres(byte[] bytes, int dataOffset, int version)
    {
        // Other versions have no known pipe field, so their rows show "0m pipe".
        if (version != Constants.saveVersion) return 0;
        if (bytes.Length < dataOffset + sizeof(WorldData)) return 0;
        fixed (byte* ptr = bytes)
        {
            WorldData* d = (WorldData*)(ptr + dataOffset);
            return d->pipeMetres;
        }
    }

    // ── Item building ────────────────────────────────────────────────────────

    void AddItem(FileInfo file)
    {
        byte[] bytes = File.ReadAllBytes(file.FullName);
        // The version and offset from this call drive compatibility, both readers and the version
        // label.
        World.TryReadSaveVersion(bytes, out int version, out int dataOffset);
        bool compatible = version == Constants.saveVersion;

        var item = new VisualElement();
        item.AddToClassList("load-game-item");
        // Incompatible rows are still added and can be selected, so the player sees why they
        // cannot be loaded.
        if (!compatible) item.AddToClassList("load-game-item--incompatible");
        item.focusable = true;
        // A tab index of 0 puts the row in Tab order, so keyboard users can reach it and submit
        // it.
        item.tabIndex = 0;

        // Left column — filename + pipe progress
        var left = new VisualElement();
        left.AddToClassList("load-game-item-left");
        item.Add(left);

        var nameLabel = new Label(Path.GetFileNameWithoutExtension(file.Name));
        nameLabel.AddToClassList("load-game-item-name");
        left.Add(nameLabel);

        var pipeLabel = new Label($"{ReadPipeMetres(bytes, dataOffset, version)}m pipe");
        pipeLabel.AddToClassList("load-game-item-pipe-metres");
        left.Add(pipeLabel);

        // Right column — playtime / version / date
        var meta = new VisualElement();
        meta.AddToClassList("load-game-item-meta");

        var playtimeLabel = new Label(ReadPlaytime(bytes, dataOffset, version));
        playtimeLabel.AddToClassList("load-game-item-playtime");
        meta.Add(playtimeLabel);

        var versionLabel = new Label($"v{version}");
        versionLabel.AddToClassList("load-game-item-version");
        meta.Add(versionLabel);

        var dateLabel = new Label(file.LastWriteTime.ToString("yyyy-MM-dd  HH:mm"));
        dateLabel.AddToClassList("load-game-item-date");
        meta.Add(dateLabel);

        item.Add(meta);

        // Mouse clicks and navigation submit both call the same selection path, using the values
        // captured for this row.
        item.RegisterCallback<ClickEvent>(_ => SelectItem(item, file.Name, compatible, version));
        item.RegisterCallback<NavigationSubmitEvent>(_ => SelectItem(item, file.Name, compatible, version));

        list.Add(item);
    }

    void SelectItem(VisualElement item, string fileName, bool compatible, int version)
    {
        // Clears the highlight from every row first, so at most one row is marked selected.
        foreach (var child in list.Children())
            child.RemoveFromClassList("selected");
        item.AddToClassList("selected");
        selectedFile = fileName;
        selectedFileCompatible = compatible;
        loadButton.SetEnabled(compatible);
        errorLabel.text = compatible ? "" : $"This save is version {version}, current version is {Constants.saveVersion} — cannot load.";
    }

    void OnLoad()
    {
        // Guards against an empty or incompatible selection even though the button is normally
        // disabled in those cases.
        if (selectedFile == null || !selectedFileCompatible) return;
        PiperMain.p.goToLoadGame(selectedFile, false, 0.5f, -1, false, false);
    }
}
