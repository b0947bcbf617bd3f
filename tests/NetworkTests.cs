using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary> The packet rules Server and Client rest on, then hosting and joining with two players on this machine. </summary>
public unsafe class NetworkTests
{
    // The server's side of a world dump: split and serialize each chunk for the reliable lane.
    private static List<byte[]> send(byte[] dump, uint packetIndex) => PacketChunk.split(dump, packetIndex).Select(c => c.serialize()).ToList();

    // The client's side: read the message as a chunk and hand it to its reassembly buffer.
    private static ReassemblyBuffer.ReassembledPacketData receive(ReassemblyBuffer buffer, byte[] message)
    {
        Assert.True(PacketChunk.tryDeserialize(message, message.Length, out PacketChunk chunk));
        return buffer.addChunk(chunk);
    }

    /// <summary>
    /// The bytes vary with position, so chunks joined in the wrong order would not compare equal.
    /// The cast wraps at 256.
    /// </summary>
    private static byte[] bytes(int size) => Enumerable.Range(0, size).Select(i => (byte)(i * 7 + 3)).ToArray();

    [Fact]
    public void worldDumpSplitIntoChunksComesBackWholeInAnyOrder()
    {
        World world = TestGame.newWorld();
        world.data.currentTick = 1234;
        byte[] dump = world.save();
        List<byte[]> messages = send(dump, 5);
        // More than two chunks makes the reverse order below differ from the sent order.
        Assert.True(messages.Count > 2);
        Assert.All(messages, m => Assert.True(m.Length <= PacketChunk.HEADER_SIZE + PacketChunk.MAX_CHUNK_SIZE));

        var buffer = new ReassemblyBuffer();
        // Feeds every chunk but the first, last to first. Nothing is returned until the missing
        // chunk 0 arrives.
        for (int i = messages.Count - 1; i > 0; i--)
            Assert.Null(receive(buffer, messages[i]));
        Assert.Null(receive(buffer, messages[1]));   // a repeated chunk doesn't count twice
        ReassemblyBuffer.ReassembledPacketData whole = receive(buffer, messages[0]);
        Assert.Equal(5u, whole.packetIndex);
        Assert.Equal(dump, whole.data);
        var loaded = new World();
        loaded.load(whole.data);
        Assert.Equal(1234ul, loaded.data.currentTick);
    }

    [Fact]
    public void onlyDumpsNewerThanTheLastCompletedOneAreAssembled()
    {
        var buffer = new ReassemblyBuffer();
        // The first and third dumps take two chunks each (one byte or two past MAX_CHUNK_SIZE).
        // The second fits in one chunk.
        List<byte[]> first = send(bytes(PacketChunk.MAX_CHUNK_SIZE + 1), 1);
        List<byte[]> second = send(bytes(10), 2);
        List<byte[]> third = send(bytes(PacketChunk.MAX_CHUNK_SIZE + 2), 3);

        Assert.Null(receive(buffer, first[0]));
        Assert.Equal(2u, receive(buffer, second[0]).packetIndex);
        // Completing dump 2 dropped the partial dump 1.
        Assert.Null(receive(buffer, first[1]));    // older than the completed dump: its partial was dropped
        Assert.Null(receive(buffer, second[0]));   // the completed dump again
        Assert.Null(receive(buffer, third[1]));
        Assert.Null(receive(buffer, send(bytes(5), 3)[0]));   // same index, another size: not part of the dump begun
        ReassemblyBuffer.ReassembledPacketData latest = receive(buffer, third[0]);
        Assert.Equal(3u, latest.packetIndex);
        Assert.Equal(bytes(PacketChunk.MAX_CHUNK_SIZE + 2), latest.data);
    }

    [Fact]
    public void messagesAreReadOnlyAsTheKindAndSizeTheyClaim()
    {
        byte[] chunk = send(bytes(100), 1)[0];
        Assert.False(PacketChunk.tryDeserialize(chunk, PacketChunk.HEADER_SIZE - 1, out _));
        Assert.False(PacketChunk.tryDeserialize(with(chunk, 0, (byte)PacketType.ServerToClient), chunk.Length, out _));
        Assert.False(PacketChunk.tryDeserialize(with(chunk, 8, 1), chunk.Length, out _));    // chunk 1 of 1
        Assert.False(PacketChunk.tryDeserialize(with(chunk, 20, 1), chunk.Length, out _));   // past the dump's end

        // A client packet carries 15 actions, the last one ending the 1328 bytes.
        var packet = new ClientToServerPacket { packetType = PacketType.ClientToServer, lastWorldPacketIndex = 7 };
        packet[ClientToServerPacket.MAX_ACTIONS - 1] = new InputAction { type = InputActionType.Respawn, sequenceNumber = 42 };
        Assert.ThrowsAny<Exception>(() => packet[ClientToServerPacket.MAX_ACTIONS] = default);
        byte[] message = PacketSerializer.toBytes(packet);
        // Each action takes 80 bytes, with its sequence number 4 bytes in. In 1328 bytes the last
        // action starts at 1248, so the number is read at 1252.
        Assert.Equal(42, BitConverter.ToInt32(message, message.Length - 80 + 4));
        Assert.True(PacketSerializer.tryFromBytes(message, message.Length, PacketType.ClientToServer, out ClientToServerPacket back));
        Assert.Equal(7u, back.lastWorldPacketIndex);
        // Slots that were never set read back as Nil.
        Assert.Equal(InputActionType.Nil, back[0].type);
        Assert.Equal(42, back[ClientToServerPacket.MAX_ACTIONS - 1].sequenceNumber);

        // The server doesn't take a Steam peer's 32-byte secret or a state packet for a client packet, nor the client the reverse.
        Assert.False(PacketSerializer.tryFromBytes(new byte[32], 32, PacketType.ClientToServer, out back));
        byte[] state = PacketSerializer.toBytes(new ServerToClientPacket { packetType = PacketType.ServerToClient });
        Assert.False(PacketSerializer.tryFromBytes(state, state.Length, PacketType.ClientToServer, out back));
        Assert.False(PacketSerializer.tryFromBytes(message, message.Length, PacketType.ServerToClient, out ServerToClientPacket _));
    }

    /// <summary>
    /// Offset 0 is the one-byte packet type. Any other offset is overwritten with a 4-byte int in
    /// BitConverter's byte order.
    /// </summary>
    private static byte[] with(byte[] message, int at, int value)
    {
        byte[] copy = (byte[])message.Clone();
        if (at == 0) copy[0] = (byte)value;
        else BitConverter.TryWriteBytes(new Span<byte>(copy, at, 4), value);
        return copy;
    }

    /// <summary> A player process driven line by line; each step ends with a screen, which marks the step done. </summary>
    private sealed class LivePlayer : IDisposable
    {
        /// <summary>
        /// A separate home per player keeps settings and saves apart.
        /// </summary>
        public readonly string home = PlayerRun.freshHome();
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private int read;

        public LivePlayer(string settings)
        {
            Directory.CreateDirectory(Path.Combine(home, "Documents/PipeGame"));
            File.WriteAllText(Path.Combine(home, "Documents/PipeGame/settings.json"), settings);
            process = PlayerRun.start(home);
            // The handlers run on other threads, so output is appended, and read in step, under
            // the same lock.
            process.OutputDataReceived += (_, e) => { lock (output) output.Append(e.Data).Append('\n'); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.Append(e.Data).Append('\n'); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary> Runs the commands and returns what the player printed since the last step. </summary>
        public string step(params string[] commands)
        {
            // "screen" goes last, so its end marker can only appear after the commands before it
            // are done.
            foreach (string c in commands.Append("screen"))
                process.StandardInput.WriteLine(c);
            process.StandardInput.Flush();
            var clock = Stopwatch.StartNew();
            while (true)
            {
                lock (output)
                {
                    string text = output.ToString(read, output.Length - read);
                    int end = text.LastIndexOf("--- end screen ---\n");
                    if (end >= 0)
                    {
                        // Skips past the marker, so the next step reads only what comes after it.
                        read += end + "--- end screen ---\n".Length;
                        return text.Substring(0, end);
                    }
                    // Fails instead of waiting forever when the process has exited or has printed
                    // no marker for 60 seconds.
                    if (process.HasExited || clock.ElapsedMilliseconds > 60000)
                        Assert.Fail("player stopped answering:\n" + output);
                }
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary> The world of the game's first manual save, as the game writes it. </summary>
        public World savedWorld()
        {
            TestGame.start();
            var world = new World();
            world.load(File.ReadAllBytes(Path.Combine(home, "Documents/PipeGame/Saves/save0001.bin")));
            return world;
        }

        public void Dispose()
        {
            // Kill(true) also ends the process's child processes.
            if (!process.HasExited)
                process.Kill(true);
            process.Dispose();
        }
    }

    private static bool hasPlayer(World world, string name)
    {
        // Empty player slots have an Empty id and are skipped.
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
            if (world.data.players.get(i).id != NetUid.Empty && world.data.players.get(i).getName() == name)
                return true;
        return false;
    }

    /// <summary> Runs frames on both until what one of them prints contains text (at most 40 rounds). </summary>
    private static string until(LivePlayer watched, LivePlayer other, string text)
    {
        var seen = new StringBuilder();
        // Up to 40 rounds of 5 frames each. The other player runs first in each round.
        for (int i = 0; i < 40 && !seen.ToString().Contains(text); i++)
        {
            other.step("frames 5");
            seen.Append(watched.step("frames 5"));
        }
        Assert.Contains(text, seen.ToString());
        return seen.ToString();
    }

    [Fact]
    public void hostJoinPlayTogetherAndStopHosting()
    {
        using var host = new LivePlayer("{\"playerName\":\"Hoster\",\"debugHudPanelOpen\":true}");
        using var client = new LivePlayer("{\"playerName\":\"Joiner\",\"debugHudPanelOpen\":true}");

        Assert.Contains("GNS listening on port 1337",
            host.step("frames 5", "click New Game", "frames 2", "key Space", "frames 5", "key Escape", "click Begin Hosting", "frames 2"));

        Assert.Contains("TextField \"Direct Connect\" = 127.0.0.1", client.step("frames 5", "click Join Game", "set Direct Connect 127.0.0.1"));
        client.step("click Join", "frames 5");
        until(host, client, "joined");
        Assert.Contains(" behind (", until(host, client, "Joiner: "));   // the host's debug HUD lists the client

        // The client's action: Unstuck sends a Respawn, which counts a wasted human in the host's world.
        client.step("key Escape", "click Unstuck");
        // 30 rounds of 10 frames each on both players.
        for (int i = 0; i < 30; i++)
        {
            host.step("frames 10");
            client.step("frames 10");
        }
        // A client records no replay: the debug menu's button leaves the game running.
        Assert.Contains("\"Record Replay\"", client.step("key F1", "frames 2", "click Record Replay", "frames 2"));
        client.step("key F1", "frames 2");
        host.step("click Save Game", "frames 2");
        client.step("key Escape", "click Save Game", "frames 2");

        // Each home's save0001.bin holds that player's first manual save.
        World hostWorld = host.savedWorld();
        Assert.Equal(1ul, hostWorld.data.humansWasted);
        Assert.True(hasPlayer(hostWorld, "Hoster") && hasPlayer(hostWorld, "Joiner"));
        World clientWorld = client.savedWorld();   // the host's world, as the client received it
        Assert.Equal(1ul, clientWorld.data.humansWasted);
        Assert.True(hasPlayer(clientWorld, "Hoster") && hasPlayer(clientWorld, "Joiner"));

        Assert.Contains("\"Singleplayer\"", host.step("click End Hosting", "frames 2"));
        until(client, host, "leaving to the main menu");
        Assert.Contains("Button \"Join Game\"", client.step("frames 2"));
    }
}
