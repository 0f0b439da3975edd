/*
 * Shows one animal stat, read as a fraction of one, as a ring with fill, color, icon, trend arrow,
 * blinker and tooltip. The owner sets Stat and Setting first, then calls the four-argument Init,
 * which stores delegates for a notification flag held outside the ring. Each UpdateUi redraws fill
 * and color, updates the arrow once per _interval of world time, animates the blinker and raises
 * the critical notification. Inverted draws 1 minus the stat.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimalStatusRing : UIComponent
{
	public Image Fill;

	public Image Icon;

	public GameObject ArrowNormal;

	public GameObject ArrowFast;

	public GameObject ArrowFaster;

	public Image Blinker;

	public Image GamepadHighlighter;

	public GamepadTooltip GamepadTooltip;

	public UITooltip ToolTip;

	public NotificationSetting Notification;

	[HideInInspector]
	public AnimalStatRangeColorAndIconSetting Setting;

	[HideInInspector]
	public short Stat;

	[HideInInspector]
	public bool Inverted;

	private float _interval = 10f;

	private float _old = -1f;

	private float _nextTimeBlinked;

	private Action<World, bool> _setNotificationSent;

	private Func<World, bool> _getNotificationSent;

	private int _isBlinking;

	private double _nextCheck;

	public override void Init(World world)
	{
		ToolTip.TooltipRequested = delegate(UITooltip t)
		{
			string translation = LocalizationManager.GetTranslation(t.TooltipTerm.Term, false);
			// Plain values round up and inverted ones round down: a stat of 0.423 shows 43, or
			// floor(57.7) = 57 when inverted.
			float value = (Inverted ? Mathf.Floor((1f - world.Animal.Stats[Stat]) * 100f) : Mathf.Ceil(world.Animal.Stats[Stat] * 100f));
			LocalizationManager.ApplyLocalizationParams(ref translation, "Value", value.ToString("##0"));
			translation = LocalizationManager.FixRTL_IfNeeded(translation);
			t.SetTooltip(translation);
		};
	}

	public void Init(World world, bool inverted, Action<World, bool> setNotification, Func<World, bool> getNotification)
	{
		Init(world);
		_setNotificationSent = setNotification;
		_getNotificationSent = getNotification;
		Inverted = inverted;
	}

	public override void UpdateUi(World world)
	{
		SetColorIconAndFill(world);
		if (_nextCheck < world.Time.Time)
		{
			SetArrow(world);
			_nextCheck = world.Time.Time + (double)_interval;
		}
		SetBlinker(world);
		// The flag is cleared as soon as the stat leaves the critical range, so the notification
		// fires again on the next crossing. With no Notification assigned, the flag is never set.
		if (Setting.IsCritical(world.Animal.Stats[Stat], Inverted))
		{
			if (Notification != null && !_getNotificationSent(world))
			{
				UISystem.ShowNotification(world, Notification, null);
				_setNotificationSent(world, arg2: true);
			}
		}
		else
		{
			_setNotificationSent(world, arg2: false);
		}
		if (EventSystem.current != null && Game.SceneReferences.UIRoot.AnimalStatusDisplay.HasFocus())
		{
			GamepadHighlighter.gameObject.SetActive(EventSystem.current.currentSelectedGameObject == GamepadTooltip.gameObject);
		}
		else
		{
			GamepadHighlighter.gameObject.SetActive(false);
		}
	}

	private void SetBlinker(World world)
	{
		float blinkerFactor = Setting.GetBlinkerFactor(world.Animal.Stats[Stat], Inverted);
		// The factor is the delay before another blink may start, and a cycle already running
		// continues while the factor stays above zero. Unscaled time keeps blinking going when the
		// time scale is zero.
		if (blinkerFactor > 0f && (_nextTimeBlinked < Time.unscaledTime || _isBlinking > 0))
		{
			Color color = Blinker.color;
			if (_isBlinking == 0)
			{
				_isBlinking = 1;
				color = Fill.color;
				color.a = 0f;
				_nextTimeBlinked = Time.unscaledTime + blinkerFactor;
			}
			if (_isBlinking == 1)
			{
				if (color.a < 1f)
				{
					// Lerping toward 1.1 rather than 1 lets alpha actually reach 1 and end the
					// fade-in. The -0.1 target does the same for the fade-out.
					color.a = Mathf.Lerp(color.a, 1.1f, Time.unscaledDeltaTime * 2f);
				}
				else
				{
					_isBlinking = 2;
				}
			}
			else if (_isBlinking == 2)
			{
				if (color.a > 0f)
				{
					color.a = Mathf.Lerp(color.a, -0.1f, Time.unscaledDeltaTime * 2f);
				}
				else
				{
					_isBlinking = 0;
				}
			}
			Blinker.color = color;
		}
		else
		{
			_isBlinking = 0;
			if (Blinker.color.a > 0f)
			{
				Color color2 = Blinker.color;
				color2.a = 0f;
				Blinker.color = color2;
			}
		}
	}

	private void SetColorIconAndFill(World world)
	{
		float num = world.Animal.Stats[Stat];
		Fill.fillAmount = (Inverted ? (1f - num) : num);
		Fill.color = Setting.GetColor(num, Inverted);
		if (Icon != null)
		{
			Icon.sprite = Setting.GetIcon(num, Inverted);
			Icon.SetNativeSize();
		}
	}

	private void SetArrow(World world)
	{
		float num = world.Animal.Stats[Stat];
		ArrowNormal.SetActive(false);
		ArrowFast.SetActive(false);
		ArrowFaster.SetActive(false);
		// The first check only records a baseline and leaves every arrow hidden.
		if (_old < 0f)
		{
			_old = num;
			return;
		}
		float num2 = (num - _old) / _interval;
		bool flag = num2 >= 0f;
		if (Inverted)
		{
			flag = !flag;
		}
		num2 = Mathf.Abs(num2);
		// The per-second rate picks the arrow. For example, 0.50 to 0.54 over 10 s gives 0.004,
		// which is below 0.006 but not below 0.003, so ArrowFast is shown; no change shows no
		// arrow.
		GameObject gameObject = ((num2 > Mathf.Epsilon) ? ((!(num2 < 0.003f)) ? ((!(num2 < 0.006f)) ? ArrowFaster : ArrowFast) : ArrowNormal) : null);
		if (gameObject != null)
		{
			gameObject.transform.localScale = new Vector3(1f, flag ? 1 : (-1), 0f);
			gameObject.SetActive(true);
		}
		_old = num;
	}
}
