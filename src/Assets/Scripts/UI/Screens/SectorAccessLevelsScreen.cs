using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// Shows sector access progress: per sector, a stack of vertical segments each
// fillable from 0.0 to 1.0. Segments fill from the bottom up as the sector gains
// access levels; the next segment fills (gradient-banded) while an access server works on it.
public class SectorAccessLevelsScreen : ScreenController
{
	private const int GRADIENT_BAND_COUNT = 6;

	// Access level at which the padlock opens; also sets the padlock's height in the column.
	public int goalLevel = 4;

	// Number of vertical segments per sector, each filled 0..1.
	public int maxLevelShown = 7;

	public List<SectorId> sectors = new List<SectorId>();

	static VectorImage _hexImage;

	readonly Dictionary<SectorId, List<SegmentViews>> _segments = new Dictionary<SectorId, List<SegmentViews>>();
	readonly Dictionary<SectorId, LockIcon> _lockIcons = new Dictionary<SectorId, LockIcon>();
	readonly Dictionary<SectorId, ServerProgress> _serverProgressBySector = new Dictionary<SectorId, ServerProgress>();

	protected override void BuildScreen(string screenName = "")
	{
		base.BuildScreen("sector.levels");

		VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
		content.AddToClassList("sector-levels-content");

		VisualElement stage = new VisualElement();
		stage.AddToClassList("sector-levels-stage");
		content.Add(stage);

		VisualElement columns = new VisualElement();
		columns.AddToClassList("sector-levels-columns");
		stage.Add(columns);

		float progressHeight = maxLevelShown > 0
			? Mathf.Clamp01((float)goalLevel / maxLevelShown)
			: 0f;

		_segments.Clear();
		_lockIcons.Clear();

		foreach (SectorId sector in sectors)
		{
			Color sectorColor = GetSectorColor(sector);

			VisualElement column = new VisualElement();
			column.AddToClassList("sector-levels-column");
			columns.Add(column);

			VisualElement stack = new VisualElement();
			stack.AddToClassList("sector-levels-stack");
			column.Add(stack);

			SegmentViews[] segments = new SegmentViews[maxLevelShown];

			for (int i = maxLevelShown - 1; i >= 0; i--)
			{
				VisualElement segment = new VisualElement();
				segment.AddToClassList("sector-level-segment");
				stack.Add(segment);

				VisualElement fillWrapper = new VisualElement();
				fillWrapper.AddToClassList("sector-level-segment-fill");
				segment.Add(fillWrapper);

				// Both fills cover the whole segment; only one is displayed at a time.
				VisualElement solid = new VisualElement();
				solid.AddToClassList("sector-level-segment-fill-solid");
				solid.style.backgroundColor = sectorColor;
				fillWrapper.Add(solid);

				VisualElement gradient = new VisualElement();
				gradient.AddToClassList("sector-level-segment-fill-gradient");
				gradient.style.display = DisplayStyle.None;
				fillWrapper.Add(gradient);

				VisualElement[] bands = new VisualElement[GRADIENT_BAND_COUNT];

				for (int bandIndex = 0; bandIndex < GRADIENT_BAND_COUNT; bandIndex++)
				{
					VisualElement band = new VisualElement();
					band.AddToClassList("sector-level-segment-band");
					gradient.Add(band);
					bands[bandIndex] = band;
				}

				segments[i] = new SegmentViews
				{
					fillWrapper = fillWrapper,
					solid = solid,
					gradient = gradient,
					bands = bands
				};
			}

			_segments[sector] = new List<SegmentViews>(segments);

			// Access-level padlock, placed at the goal level's height in the column.
			VisualElement lockWrap = new VisualElement();
			lockWrap.AddToClassList("sector-levels-lock-wrap");
			lockWrap.style.bottom = new StyleLength(new Length(progressHeight * 100, LengthUnit.Percent));
			stack.Add(lockWrap);

			LockIcon lockIcon = new LockIcon();
			lockIcon.AddToClassList("sector-levels-lock-icon");
			lockWrap.Add(lockIcon);
			_lockIcons[sector] = lockIcon;

			// Sector hex behind the letter, tinted to the sector color via unity-background-image-tint-color.
			VisualElement hex = new VisualElement();
			hex.AddToClassList("sector-levels-hex");
			hex.style.backgroundImage = new StyleBackground(LoadHex());
			hex.style.unityBackgroundImageTintColor = sectorColor;
			column.Add(hex);

			Label letter = new Label(Constants.sectorNames[(sbyte)sector].Substring(0, 1));
			letter.AddToClassList("sector-levels-hex-label");
			hex.Add(letter);
		}

		Label heading = new Label("NEXUS ACCESS PROGRESS");
		heading.AddToClassList("sector-levels-heading");
		content.Add(heading);
	}

	protected override void UpdateScreen()
	{
		base.UpdateScreen();

		World world = PiperMain.p.game.world;
		UpdateServerProgress(world);

		foreach (SectorId sector in sectors)
		{
			int unlocked = world.getSectorAccessLevel(sector);
			bool hasProgress = _serverProgressBySector.TryGetValue(sector, out ServerProgress serverProgress);
			float busyHeight = hasProgress ? serverProgress.partial : 0f;

			Color sectorColor = GetSectorColor(sector);
			Color highlight = Color.Lerp(sectorColor, Color.white, 0.6f);

			// Padlock opens once the sector reaches the goal level.
			_lockIcons[sector].Unlocked = unlocked >= goalLevel;

			List<SegmentViews> segments = _segments[sector];

			// Segment i is full below the unlocked count, filled to busyHeight at the unlocked
			// count, empty above. Filled segments animate while a server is progressing.
			for (int i = 0; i < segments.Count; i++)
			{
				SegmentViews segment = segments[i];
				float fill = i < unlocked ? 1f : i == unlocked ? busyHeight : 0f;
				segment.fillWrapper.style.height = new StyleLength(new Length(fill * 100, LengthUnit.Percent));

				bool animate = fill > 0f && hasProgress && serverProgress.progressing;
				segment.solid.style.display = animate ? DisplayStyle.None : DisplayStyle.Flex;
				segment.gradient.style.display = animate ? DisplayStyle.Flex : DisplayStyle.None;

				if (!animate) continue;

				for (int bandIndex = 0; bandIndex < segment.bands.Length; bandIndex++)
				{
					float phase = 0.5f + 0.5f * Mathf.Sin((Time.time * 2.2f) - (bandIndex * 0.5f));
					segment.bands[bandIndex].style.backgroundColor = Color.Lerp(sectorColor, highlight, phase);
				}
			}
		}
	}

	private unsafe void UpdateServerProgress(World world)
	{
		_serverProgressBySector.Clear();

		// If two servers share a sector, the last one found wins.
		for (int i = 0; i < world.props.slabs.size; i++)
		{
			Prop* prop = world.props.slabs.get(i);
			if (!prop->slabHeader.allocated || prop->prototypeId != PropPrototypeId.AccessServer) continue;

			SectorId sector = prop->data.accessServer.sector;
			if (!_segments.ContainsKey(sector)) continue;

			_serverProgressBySector[sector] = new ServerProgress
			{
				partial = Mathf.Clamp01(PropLogic.GetAccessServerCompletion(world, prop)),
				progressing = !PropLogic.IsAccessServerHalted(world, prop)
			};
		}
	}

	static Color GetSectorColor(SectorId sector)
	{
		return Constants.sectorColors.TryGetValue(sector, out Color color) ? color : Color.gray;
	}

	static VectorImage LoadHex()
	{
		return _hexImage ??= Resources.Load<VectorImage>("Icons/sector_hex");
	}

	struct ServerProgress
	{
		public float partial;
		public bool progressing;
	}

	class SegmentViews
	{
		public VisualElement fillWrapper;
		public VisualElement solid;
		public VisualElement gradient;
		public VisualElement[] bands;
	}

	// Sector access padlock, drawn with Painter2D so the line art stays crisp at any size.
	// Open it by raising and tilting the shackle.
	private static readonly Color LockIconColor = new Color(0.349f, 0.651f, 0.949f);

	class LockIcon : VisualElement
	{
		private bool _unlocked;
		public bool Unlocked
		{
			get => _unlocked;
			set
			{
				if (_unlocked == value) return;
				_unlocked = value;
				MarkDirtyRepaint();
			}
		}

		public LockIcon()
		{
			generateVisualContent += Draw;
		}

		void Draw(MeshGenerationContext ctx)
		{
			float width = resolvedStyle.width;
			float height = resolvedStyle.height;
			if (width <= 0 || height <= 0) return;

			Painter2D paint = ctx.painter2D;

			paint.strokeColor = LockIconColor;
			paint.fillColor = LockIconColor;
			paint.lineWidth = Mathf.Max(1.5f, width * 0.12f);
			paint.lineCap = LineCap.Round;

			// Shackle: a 180-degree arc across the top. Unlocked raises it and tilts it to the right.
			float archRadius = width * 0.27f;
			Vector2 archCenter = _unlocked
				? new Vector2(width * 0.64f, height * 0.22f)
				: new Vector2(width * 0.5f, height * 0.4f);

			float arcStart = _unlocked ? 160f : 180f;
			float arcEnd = _unlocked ? 340f : 360f;

			paint.BeginPath();
			paint.Arc(archCenter, archRadius, new Angle(arcStart), new Angle(arcEnd));
			paint.Stroke();

			// Padlock body - solid 80% wide, half-height rectangle anchored just above center.
			float bodyWidth = width * 0.8f;
			float bodyHeight = height * 0.5f;
			float bodyLeft = (width - bodyWidth) * 0.5f;
			float bodyTop = height * 0.46f;

			paint.BeginPath();
			paint.MoveTo(new Vector2(bodyLeft, bodyTop));
			paint.LineTo(new Vector2(bodyLeft + bodyWidth, bodyTop));
			paint.LineTo(new Vector2(bodyLeft + bodyWidth, bodyTop + bodyHeight));
			paint.LineTo(new Vector2(bodyLeft, bodyTop + bodyHeight));
			paint.ClosePath();
			paint.Fill();
		}
	}
}
