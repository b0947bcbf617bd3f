/*
 * Drives the visuals and tooltip of a prop whose slots each carry a collected flag, with a refresh
 * tick read from prop->data.refreshable. Every 12 ticks, staggered by entity id, Update refreshes
 * the upgrade indicator and sets the ready indicator to one of three states, chosen by how many
 * slots are flagged. createTooltips adds labels named time, next and ready. updateTooltips finds
 * them by name and shows readiness, the time until the next item and the time until every slot is
 * filled.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class RefreshableLootBehavior : PropBehaviour
{
    /// <summary>
    /// FormerlySerializedAs makes values serialized under itemGiven, maxAmount and amountPerPull
    /// load into these fields.
    /// </summary>
    [FormerlySerializedAs("itemGiven")]
    public InventoryItemPrototypeId editorOnly_itemGiven = InventoryItemPrototypeId.Obtainium;
    
    [FormerlySerializedAs("maxAmount")]
    public int editorOnly_maxAmount = 1;
    
    [FormerlySerializedAs("amountPerPull")]
    public int editorOnly_amountPerPull = 1;
    
    public ResearchId editorOnly_requiredId = ResearchId.Base;
    
    /// <summary>
    /// Toggle to show/hide open indicator based on upgrade
    /// </summary>
    public UpgradeToggle openToggle;
    /// <summary>
    /// Set from the prop's upgrade flag at openToggle.upgradeIndex, and only when both openToggle
    /// and this field are assigned.
    /// </summary>
    public BaseIndicator openIndicator;

    /// <summary>
    /// Animated indicator to show if there are items to collect
    /// </summary>
    public BaseStep readyIndicator;

    protected override bool showVerbose => true;

    public RefreshableLootBehavior(PropPrototypeId id) : base(id) {}

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        
        if (openToggle != null && openIndicator != null)
        {
            // When tryGet returns null, the indicator is left unchanged.
            var prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
            if (prop != null) {
                openIndicator.SetState(prop->getUpgraded(openToggle.upgradeIndex), true);
            }
        }
        
        if (readyIndicator == null) {
            return;
        }

        // Init runs on every reset; the indicator's state is then set by the next Update that
        // passes the tick filter.
        readyIndicator.Init();
    }

    public override unsafe void Update()
    {
        //spread on different frame
        ulong interval = 12;
        // Work runs once every 12 ticks, on the ticks whose remainder matches the entity id's
        // remainder. For example, id 25 gives remainder 1, so it runs on ticks 1, 13, 25 and so
        // on.
        if (EntityId.ToULong(gameObject.GetEntityId()) % interval != PiperMain.p.game.world.data.currentTick % interval)
            return;
            
        var prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
        if (prop == null) {
            return;
        }
        
        int collectedCount = 0;
        for (int i = 0; i < prop->data.refreshable.maxAmount; i++) {
            if (prop->data.refreshable.getCollected(i))collectedCount++;
        }

        if (openToggle != null && openIndicator != null)
        {
            openIndicator.SetState(prop->getUpgraded(openToggle.upgradeIndex), false);
        }

        
        updateStatusIndicator();
    }

    
    
    /// <summary>
    /// The number of slots with the collected flag set picks the state: 2 when all are set, 0 when
    /// none are, 1 otherwise. With maxAmount 4 and two flags set, the state is 1. With maxAmount 0
    /// both checks hold, and state 2 wins.
    /// </summary>
    private unsafe void updateStatusIndicator() {
        if (readyIndicator == null) {
            return;
        }

        var prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId);
        if (prop == null) {
            return;
        }

        var collectedCount = 0;
        for (var i = 0; i < prop->data.refreshable.maxAmount; i++) {
            if (prop->data.refreshable.getCollected(i)) {
                collectedCount++;
            }
        }

        bool readyToCollect = collectedCount == prop->data.refreshable.maxAmount;
        bool nothingAvailable = collectedCount == 0;

        if (readyToCollect) {
            readyIndicator.SetState(2);
        } else if (nothingAvailable) {
            readyIndicator.SetState(0);
        } else {
            readyIndicator.SetState(1);
        }
    }


    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        var inherited = base.createTooltips(requestedTags);
        
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return inherited;
        }
        
        var remainingTimeElement = new Label { name = "time"};
        remainingTimeElement.AddToClassList("hudtext");
        // A single-slot prop never shows the Full in line, so the label starts hidden.
        if (propHandle.p->data.refreshable.maxAmount == 1) {
            remainingTimeElement.style.display = DisplayStyle.None;
        }
        _propTooltip.extraContent.Add(remainingTimeElement);
        
        var nextElement = new Label { name = "next"};
        nextElement.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(nextElement);
        
        var readyElement = new Label { name = "ready", text = "Ready for Collection"};
        readyElement.AddToClassList("hudtext");
        readyElement.AddToClassList("correct");
        _propTooltip.extraContent.Add(readyElement);
        

        return inherited;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags) {
        base.updateTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) { 
            return;
        }
        
        var prop = propHandle.p;
        int collectedCount = 0;
        for (int i = 0; i < prop->data.refreshable.maxAmount; i++) {
            if (prop->data.refreshable.getCollected(i))collectedCount++;
        }
        
        bool isFull = collectedCount == prop->data.refreshable.maxAmount;
        
        //update time
        var show = new StyleEnum<DisplayStyle>(DisplayStyle.Flex);
        var hide = new StyleEnum<DisplayStyle>(DisplayStyle.None);
        

        var remainingTimeElement = _propTooltip.Q<Label>("time");
        var nextElement = _propTooltip.Q<Label>("next");
        // Ready shows once any slot is flagged. Next hides when every slot is flagged, and time
        // also hides for single-slot props.
        _propTooltip.Q<Label>("ready").style.display = collectedCount > 0 ? show : hide;
        
        nextElement.style.display = isFull ? hide : show;
        remainingTimeElement.style.display = (isFull || prop->data.refreshable.maxAmount == 1) ? hide : show;
        
        // Once every slot is flagged there is nothing left to count down.
        if (isFull)
            return;
        
        var missingCount = prop->data.refreshable.maxAmount - collectedCount;
        // Each item takes 1800 ticks times amountPerPull, and the tick counts are divided by 60
        // before formatSecondsAsTime.
        var ticksPerItem = 1800 * prop->data.refreshable.amountPerPull;
            
        var remainingTicksForNext = ticksPerItem;
        var remainingTicks = ticksPerItem * (missingCount);
            
        // At ulong.MaxValue both estimates use whole ticksPerItem intervals; otherwise the next
        // item uses the real countdown. Example: maxAmount 3, one slot set, amountPerPull 1 and
        // 600 ticks left give next = 600 ticks, shown as 10 s, and full = 600 + 1800 = 2400 ticks,
        // shown as 40 s.
        if (prop->data.refreshable.nextRefreshTick < ulong.MaxValue) {
            remainingTicksForNext = (int)(prop->data.refreshable.nextRefreshTick - PiperMain.p.game.world.data.currentTick);
            remainingTicks = remainingTicksForNext + ticksPerItem * (missingCount - 1);
        }
            
        remainingTimeElement.text = $"Full in {Utils.formatSecondsAsTime(remainingTicks / 60)}";
        nextElement.text = $"Next item in {Utils.formatSecondsAsTime(remainingTicksForNext / 60)}";
    }
}
