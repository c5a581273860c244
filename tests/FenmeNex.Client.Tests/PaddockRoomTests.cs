/*
 * Tests the Paddock Diffusion room's client pieces against the shared server: PaddockChatItem's
 * rendering of moderated and staff messages, and ModuleManager's reaction when the administrator
 * ends the session. Rooms are entered through StubHost.InsideAsync, which returns an unlocked
 * PaddockAccessCoordinator whose event stream is open, together with the member's echoed first
 * message. The Next helper turns a matching PaddockEvent into a task limited to 10 seconds. It
 * must be subscribed before the action that raises the event.
 */
using FenmeNex.Client.Modules.PaddockDiffusion;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Tests;

namespace FenmeNex.Client.Tests;

/// <summary>Paddock Diffusion room: chat lines (J15); the session's end sends ModuleManager back to the control center (J5, J15).</summary>
[Collection(StubCollection.Name)]
public sealed class PaddockRoomTests
{
    /// <summary>
    /// OpenPaddockAsync ends any open session before creating one, so every test reusing this code
    /// gets a fresh session.
    /// </summary>
    private const string Code = "grille-2026";
    private readonly StubHost _stub;

    public PaddockRoomTests(StubHost stub)
    {
        _stub = stub;
        LocalData.Reset();
    }

    private PaddockService.PaddockServiceClient Admin => new(_stub.Admin.Channel);

    [Fact]
    public async Task Chat_MessageDeletedByTheModeration_ShowsAsDeleted()
    {
        var (_, paddock, message) = await _stub.InsideAsync(Code);
        using var _ = paddock;
        var line = new PaddockChatItem(message, null);
        var changed = new List<string?>();
        line.PropertyChanged += (_, args) => changed.Add(args.PropertyName);
        // Subscribed before the moderation call so the update event cannot arrive unobserved.
        var updated = Next(paddock, item => item.Type == PaddockEventType.ChatMessageUpdated && item.ChatMessage.MessageId == message.MessageId);

        var deleted = await Admin.ModerateChatAsync(new ModerateChatRequest { Action = ChatModerationAction.Delete, MessageId = message.MessageId });
        // The line takes the server's updated message, as the room does when it receives the
        // event.
        line.UpdateMessage((await updated).ChatMessage);

        Assert.True(deleted.Success, deleted.Message);
        // A deleted message shows the fixed text and carries no badge.
        Assert.Equal(("Message supprimé", false), (line.Body, line.HasBadge));
        Assert.Contains(nameof(PaddockChatItem.Body), changed);
        changed.Clear();
        // An equal clone must raise no PropertyChanged, so the message is compared by value, not
        // by reference.
        line.UpdateMessage(line.Source.Clone()); // the same message again: nothing to redraw
        Assert.Empty(changed);
    }

    [Fact]
    public void Chat_StaffMessagesCarryTheirRole()
    {
        static (string, string, bool) Badge(bool administrator, bool moderator)
        {
            var line = new PaddockChatItem(new ChatMessage { IsAdministrator = administrator, IsModerator = moderator }, null);
            return (line.Badge, line.BadgeColor, line.HasBadge);
        }

        // Administrator wins when both flags are set; plain members get empty badge text, though
        // BadgeColor still has a value.
        Assert.Equal(("ADMIN", "#FFFF625A", true), Badge(true, true));
        Assert.Equal(("MOD", "#FFC794E8", true), Badge(false, true));
        Assert.Equal(("", "#FFD0A65A", false), Badge(false, false));
    }

    [Fact]
    public async Task SessionEnd_OpensTheControlCenterThenClosesTheRoom()
    {
        var (_, paddock, _) = await _stub.InsideAsync(Code);
        using var _ = paddock;
        // Shares the test's coordinator so ModuleManager reacts to the same paddock events; the
        // two nulls are the clients that only module windows use.
        using var modules = new ModuleManager(null!, null!, new AppSettingsStore(), paddock);
        modules.SetModuleEnabled("PaddockDiffusion", true);
        bool? roomOpenWhenRequested = null; // the control center must be open before the room (maybe the last window) closes
        modules.ControlCenterRequested += (_, _) => roomOpenWhenRequested = modules.IsModuleEnabled("PaddockDiffusion");
        var ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        paddock.SessionEnded += (_, _) => ended.TrySetResult(); // runs after ModuleManager's handler

        // Ending the session from the administrator side makes the member's coordinator raise
        // SessionEnded.
        Assert.True((await Admin.EndSessionAsync(new EndPaddockSessionRequest())).Success);

        await ended.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // True means the room was still on when the control center was requested, proving the
        // request comes before the switch-off.
        Assert.True(roomOpenWhenRequested);
        Assert.False(modules.IsModuleEnabled("PaddockDiffusion"));
    }

    private static Task<PaddockEvent> Next(PaddockAccessCoordinator paddock, Func<PaddockEvent, bool> match)
    {
        // Continuations run asynchronously, so the awaiting test does not resume inside the
        // coordinator's event dispatch.
        var seen = new TaskCompletionSource<PaddockEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
        paddock.EventReceived += (_, item) => { if (match(item)) seen.TrySetResult(item); };
        // The handler stays attached for the coordinator's lifetime; any match after the first is
        // ignored by TrySetResult.
        return seen.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
