/*
 * Runs a decontamination screen as a four-state machine, with one view per state and only one view
 * displayed at a time. A left click in Idle starts a timed run that turns on the steam particles
 * and the decontamination light. When the timer reaches decontaminationTime the run ends in
 * Failed, and another left click returns to Idle. Success is reached only when the game's
 * goalData.decontaminationOverridden flag is set. UpdateScreen checks that flag on every refresh
 * from any other state, and nothing ever leaves Success. Run progress shows on a custom-drawn ring
 * that repaints whenever its value changes.
 */
using System;
using PiperPayloadScriptMod;
using PiperPayloadScriptMod.UIToolkit;
using UnityEngine;
using UnityEngine.UIElements;

public class DecontamScreen : ScreenController
{
	private enum State
	{
		Idle,
		Running,
		Failed,
		Success
	}

	/// <summary>
	/// A ring drawn with Painter2D, with a child label that UpdateScreen fills with the percentage
	/// text.
	/// </summary>
	private class CircularProgress : VisualElement
	{
		private float _progress;

		public float progress
		{
			get
			{
				return _progress;
			}
			set
			{
				_progress = value;
				// Marks the element for repaint so Draw runs again with the new value; without
				// this the ring would not visibly change.
				MarkDirtyRepaint();
			}
		}

		public CircularProgress()
		{
			// Appends Draw to any existing content generator instead of replacing it.
			base.generateVisualContent = (Action<MeshGenerationContext>)Delegate.Combine(base.generateVisualContent, new Action<MeshGenerationContext>(Draw));
			Label label = new Label
			{
				name = "decontam-percent-label"
			}.AddClass("decontam-percent");
			Add(label);
		}

		private void Draw(MeshGenerationContext ctx)
		{
			float width = base.resolvedStyle.width;
			float height = base.resolvedStyle.height;
			// Draws nothing until layout has given the element a positive width and height.
			if (!(width <= 0f) && !(height <= 0f))
			{
				Painter2D painter2D = ctx.painter2D;
				Vector2 center = new Vector2(width / 2f, height / 2f);
				float lineWidth = 12f;
				// For example, a 200 by 150 element gives a radius of 63; the 12-wide stroke is
				// centred on that radius, so it stays inside the box.
				float radius = Mathf.Min(width, height) / 2f - lineWidth;
				painter2D.lineWidth = lineWidth;
				painter2D.lineCap = LineCap.Round;
				painter2D.strokeColor = new Color(0f, 0.25f, 0f);
				painter2D.BeginPath();
				painter2D.Arc(center, radius, Angle.Degrees(0f), Angle.Degrees(360f), ArcDirection.Clockwise);
				painter2D.Stroke();
				// Values at or below 0.001 are skipped so that round caps don't draw a lone dot at
				// the top.
				if (_progress > 0.001f)
				{
					painter2D.strokeColor = new Color(0.678f, 1f, 0f);
					painter2D.BeginPath();
					// Starts at -90 degrees and sweeps 360 × progress clockwise; for example, a
					// progress of 0.25 ends at 0 degrees.
					painter2D.Arc(center, radius, Angle.Degrees(-90f), Angle.Degrees(-90f + 360f * _progress), ArcDirection.Clockwise);
					painter2D.Stroke();
				}
			}
		}
	}

	public ParticleSystem steamParticles;

	public Light normalLight;

	public Light decontamLight;

	/// <summary>
	/// Seconds; compared against timer, which accumulates Time.deltaTime only while Running.
	/// </summary>
	public float decontaminationTime = 5f;

	/// <summary>
	/// Starts as Idle, the enum's default value.
	/// </summary>
	private State state;

	private float timer;

	private VisualElement idleView;

	private VisualElement progressView;

	private VisualElement failedView;

	private VisualElement successView;

	private CircularProgress progressRing;

	/// <summary>
	/// Reads the game's override flag; UpdateScreen treats true as completion from any state.
	/// </summary>
	public bool DecontamSuccess()
	{
		return PiperMain.p.game.world.data.goalData.decontaminationOverridden;
	}

	protected override void BuildScreen(string screenName = "")
	{
		base.BuildScreen("decontamination.status");
		VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
		content.AddToClassList("decontam-content");
		BuildIdleView(content);
		BuildProgressView(content);
		BuildFailedView(content);
		BuildSuccessView(content);
		// The screen opens in Idle, so the first left click is the one that starts a run.
		leftClickEnabled = true;
		leftClickVerb = "Begin";
	}

	private void BuildIdleView(VisualElement content)
	{
		idleView = new VisualElement();
		idleView.AddToClassList("decontam-view");
		content.Add(idleView);
		VisualElement statusList = new VisualElement();
		statusList.AddToClassList("decontam-status-list");
		idleView.Add(statusList);
		AddStatusItem(statusList, "Decontamination sensor operational");
		AddStatusItem(statusList, "Ship lockdown active");
		idleView.Add(new Label
		{
			text = "Begin Decontamination"
		}.AddClass("decontam-begin-btn"));
	}

	private void AddStatusItem(VisualElement parent, string text)
	{
		VisualElement item = new VisualElement();
		item.AddToClassList("decontam-status-item");
		parent.Add(item);
		VisualElement dot = new VisualElement().AddClass("decontam-status-dot");
		item.Add(dot);
		item.Add(new Label
		{
			text = text
		}.AddClass("decontam-status-label"));
	}

	private void BuildProgressView(VisualElement content)
	{
		progressView = new VisualElement();
		progressView.AddToClassList("decontam-view");
		// Every view except idle starts hidden; the state methods switch display between None and
		// Flex.
		progressView.style.display = DisplayStyle.None;
		content.Add(progressView);
		progressView.Add(new Label
		{
			text = "Decontaminating..."
		}.AddClass("decontam-progress-label"));
		progressRing = new CircularProgress();
		progressRing.AddToClassList("decontam-progress-ring");
		progressView.Add(progressRing);
	}

	private void BuildFailedView(VisualElement content)
	{
		failedView = new VisualElement();
		failedView.AddToClassList("decontam-view");
		failedView.style.display = DisplayStyle.None;
		content.Add(failedView);
		failedView.Add(new Label
		{
			text = "DECONTAMINATION\nFAILED"
		}.AddClass("decontam-failed-label"));
	}

	private void BuildSuccessView(VisualElement content)
	{
		successView = new VisualElement();
		successView.AddToClassList("decontam-view");
		successView.style.display = DisplayStyle.None;
		content.Add(successView);
		successView.Add(new Label
		{
			text = "DECONTAMINATION\nSUCCESS"
		}.AddClass("decontam-success-label"));
	}

	public override void BasicInteraction(InteractionMode mode, SCInputButton button)
	{
		// Only the left button acts, and only in Idle or Failed; clicks while Running or in
		// Success do nothing.
		if (button != SCInputButton.Left)
		{
			return;
		}
		if (state == State.Idle)
		{
			StartDecontam();
		}
		else if (state == State.Failed)
		{
			ReturnToIdle();
		}
	}

	private void StartDecontam()
	{
		state = State.Running;
		// Resets timer so each run counts again from 0 toward decontaminationTime.
		timer = 0f;
		if (steamParticles != null)
		{
			steamParticles.Play();
		}
		if (decontamLight != null)
		{
			decontamLight.enabled = true;
		}
		if (normalLight != null)
		{
			normalLight.enabled = false;
		}
		idleView.style.display = DisplayStyle.None;
		progressView.style.display = DisplayStyle.Flex;
		// Clicking is disabled for the whole run, so it can end only by timing out or by the
		// override.
		leftClickEnabled = false;
	}

	private void ReturnToIdle()
	{
		state = State.Idle;
		failedView.style.display = DisplayStyle.None;
		idleView.style.display = DisplayStyle.Flex;
		leftClickEnabled = true;
		leftClickVerb = "Begin";
	}

	private void CompleteDecontam()
	{
		state = State.Success;
		if (steamParticles != null)
		{
			steamParticles.Stop();
		}
		if (decontamLight != null)
		{
			decontamLight.enabled = false;
		}
		if (normalLight != null)
		{
			normalLight.enabled = true;
		}
		// Hides every view because Success can be entered from Idle, Running or Failed.
		idleView.style.display = DisplayStyle.None;
		progressView.style.display = DisplayStyle.None;
		failedView.style.display = DisplayStyle.None;
		successView.style.display = DisplayStyle.Flex;
		leftClickEnabled = false;
	}

	private void FailDecontam()
	{
		state = State.Failed;
		if (steamParticles != null)
		{
			steamParticles.Stop();
		}
		if (decontamLight != null)
		{
			decontamLight.enabled = false;
		}
		if (normalLight != null)
		{
			normalLight.enabled = true;
		}
		// The idle view needs no change here because StartDecontam already hid it.
		progressView.style.display = DisplayStyle.None;
		failedView.style.display = DisplayStyle.Flex;
		leftClickEnabled = true;
		leftClickVerb = "Dismiss";
	}

	protected override void UpdateScreen()
	{
		base.UpdateScreen();
		// The override is checked before the running logic, so it wins even mid-run or while
		// sitting in Idle or Failed.
		if (state != State.Success && DecontamSuccess())
		{
			CompleteDecontam();
		}
		else
		{
			// Idle and Failed have no per-frame work; only Running advances the timer.
			if (state != State.Running)
			{
				return;
			}
			timer += Time.deltaTime;
			// For example, with decontaminationTime 5 and timer 2.5, progress is 0.5 and the label
			// shows "50%"; the clamp holds progress at 1 on the final frame.
			float progress = Mathf.Clamp01(timer / decontaminationTime);
			progressRing.progress = progress;
			// The label is found by the name the ring's constructor gave it.
			Label percentLabel = progressRing.Q<Label>("decontam-percent-label");
			percentLabel.text = $"{Mathf.RoundToInt(progress * 100f)}%";
			// A decontaminationTime of zero or less fails on the first running update, since timer
			// is never negative.
			if (timer >= decontaminationTime)
			{
				FailDecontam();
			}
		}
	}
}
