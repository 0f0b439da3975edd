/// <summary>
/// Drives the animal's Health, Poison, Energy and Hunger status rings as one panel. Init binds each
/// of these rings to its stat id and picks its color-and-icon setting. It gives each one get/set
/// delegates for a notification flag kept on world.Animal. It also registers each ring's gamepad
/// tooltip with the navigator, which starts disabled. UpdateUi refreshes those rings on every call.
/// Only while the navigator is enabled does it also run gamepad navigation, until ActionType1 is
/// released.
/// </summary>
public class AnimalStatusDisplay : UIComponent
{
	public AnimalStatusRing Health;

	public AnimalStatusRing Poison;

	public AnimalStatusRing Energy;

	public AnimalStatusRing Hunger;

	public AnimalStatusRing Trust;

	public SelectableNavigator Navigator;

	public override void Init(World world)
	{
		Health.Stat = AnimalSystem.Health;
		Poison.Stat = AnimalSystem.Poison;
		Energy.Stat = AnimalSystem.Energy;
		Hunger.Stat = AnimalSystem.Hunger;
		Hunger.Inverted = true;
		Energy.Inverted = true;
		// Settings are matched to rings by state id. If two entries share an id, the later one
		// wins, and an id with no entry leaves that ring's Setting unassigned.
		AnimalStatRangeColorAndIconSetting[] array = Game.Settings.IconSettings.AnimalStateRangeIcons;
		for (int i = 0; i < array.Length; i++)
		{
			short iD = array[i].State.ID;
			if (iD == AnimalSystem.Poison)
			{
				Poison.Setting = array[i];
			}
			if (iD == AnimalSystem.Hunger)
			{
				Hunger.Setting = array[i];
			}
			if (iD == AnimalSystem.Energy)
			{
				Energy.Setting = array[i];
			}
			if (iD == AnimalSystem.Health)
			{
				Health.Setting = array[i];
			}
		}
		Health.Init(world, false, delegate(World w, bool b)
		{
			w.Animal.NotificationDyingSent = b;
		}, (World w) => w.Animal.NotificationDyingSent);
		Poison.Init(world, false, delegate(World w, bool b)
		{
			w.Animal.NotificationPoisonedSent = b;
		}, (World w) => w.Animal.NotificationPoisonedSent);
		Energy.Init(world, true, delegate(World w, bool b)
		{
			w.Animal.NotificationExhaustedSent = b;
		}, (World w) => w.Animal.NotificationExhaustedSent);
		Hunger.Init(world, true, delegate(World w, bool b)
		{
			w.Animal.NotificationStarvingSent = b;
		}, (World w) => w.Animal.NotificationStarvingSent);
		Navigator.Children.Add(Poison.GamepadTooltip);
		Navigator.Children.Add(Hunger.GamepadTooltip);
		Navigator.Children.Add(Energy.GamepadTooltip);
		Navigator.Children.Add(Health.GamepadTooltip);
		Navigator.Init();
		// Gamepad focus stays off until SetFocus(world, true) is called.
		Navigator.enabled = false;
	}

	public bool HasFocus()
	{
		return Navigator.enabled;
	}

	public void SetFocus(World world, bool enable)
	{
		UISystem.EnableSettingsActionMaps(world, enable, null);
		Navigator.enabled = enable;
	}

	public override void UpdateUi(World world)
	{
		Health.UpdateUi(world);
		Poison.UpdateUi(world);
		Energy.UpdateUi(world);
		Hunger.UpdateUi(world);
		if (Navigator.enabled)
		{
			Navigator.UpdateUI();
			if (UISystem.GetButton(ButtonActions.ActionType1).ReleasedThisFrame(false))
			{
				SetFocus(world, false);
			}
		}
	}
}
