/*
 * Shows a translucent, monospaced debug panel with a title, a variable list of network rows and a
 * shadow line. updateFromNetwork fills the title and rows from a server, a client or neither, and
 * syncRowCount keeps the row count matched to the data. updateFromCamera reads the shadow request
 * count from the URP camera data. Hiding the panel through visible also sets display to none, and
 * network updates are skipped while it is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering.Universal;

public class DebugHudPanelElement : VisualElement {
    public bool visible {
        get => _visible;
        set {
            _visible = value;
            style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
    private bool _visible = true;

    /// <summary>
    /// Static, so every panel shares one font built from the first of these names the OS can
    /// provide; when the font is null the constructor leaves the default font in place.
    /// </summary>
    private static readonly Font monoFont = Font.CreateDynamicFontFromOSFont(
        new[] { "Consolas", "Courier New", "Menlo", "Monaco", "DejaVu Sans Mono", "Liberation Mono", "monospace" },
        12
    );

    private readonly Label titleLabel;
    private readonly VisualElement netSection;

    private readonly Label shadowLabel;

    public DebugHudPanelElement() {
        style.backgroundColor = new Color(0, 0, 0, 0.5f);
        style.paddingLeft   = 6;
        style.paddingRight  = 6;
        style.paddingTop    = 4;
        style.paddingBottom = 4;
        style.alignSelf     = Align.FlexStart;

        if (monoFont != null) {
            style.unityFontDefinition = new StyleFontDefinition(FontDefinition.FromFont(monoFont));
        }

        titleLabel = new Label();
        Add(titleLabel);

        netSection = new VisualElement();
        Add(netSection);

        shadowLabel = new Label();
        Add(shadowLabel);
    }

    public void updateFromCamera(Camera camera) {
        var data = camera.GetUniversalAdditionalCameraData();
        var cullingResults = data.lightCullingState;
        var lastRequestCount = cullingResults.lastShadowRequestCount;
        // The parenthesised value is integer division, so a count of 14 shows as 2.
        shadowLabel.text = $"Shadow request count: {lastRequestCount} ({lastRequestCount / 6})";
    }

    /// - server: "server tick: N" header + one row per client: "<name>: S.SSs behind (TTTT ticks)"
    /// - client: "net" header + single row: "behind server: S.SSs (TTTT ticks)"
    /// - single player: empty
    public void updateFromNetwork(NetworkManager networkManager) {
        // A hidden panel keeps its last text, so rows may be stale when it is shown again until
        // the next call.
        if (!visible) return;
        if (networkManager is Server server) {
            var tick = PiperMain.p.game.world.data.currentTick;
            titleLabel.text = $"server tick: {tick}";

            // The snapshot is taken against the same tick shown in the title, so the header and
            // the rows describe one moment.
            var clients = server.getClientLagSnapshot(tick);
            syncRowCount(clients.Count);
            for (int i = 0; i < clients.Count; i++) {
                // The cast holds because netSection only ever receives Labels, from syncRowCount.
                var label = (Label)netSection[i];
                // The float cast avoids integer division; at 60 ticks per second, 90 ticks behind
                // shows as 1.50s.
                float seconds = (float)clients[i].ticksBehind / Constants.TICKS_PER_SECOND;
                // The ,4 alignment right-pads the tick count to four characters, so the rows stay
                // lined up in the monospaced font.
                label.text = $"{clients[i].name}: {seconds:F2}s behind ({clients[i].ticksBehind,4} ticks)";
            }
        } else if (networkManager is Client client) {
            titleLabel.text = "net";
            syncRowCount(1);
            var ticks = client.getTicksBehind();
            float seconds = (float)ticks / Constants.TICKS_PER_SECOND;
            ((Label)netSection[0]).text = $"behind server: {seconds:F2}s ({ticks,4} ticks)";
        } else {
            titleLabel.text = "";
            syncRowCount(0);
        }
    }

    /// Add or remove labels in netSection so it has exactly `desired` children.
    private void syncRowCount(int desired) {
        while (netSection.childCount < desired) {
            netSection.Add(new Label());
        }
        while (netSection.childCount > desired) {
            // Rows are removed from the end, so the labels that remain keep their indices
            // 0..desired-1 for the loop in updateFromNetwork.
            netSection.RemoveAt(netSection.childCount - 1);
        }
    }
}
