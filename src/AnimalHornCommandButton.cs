/// <summary>
/// Blows the horn with one command (sleep, eat, walk...); the creature decides in its next update
/// whether it obeys. Each command has its own cooldown.
/// </summary>
public class AnimalHornCommandButton : AnimalInteractionButton
{
    public AnimalHornCommand Command { get; private set; }

    public void Init(World world, AnimalHornCommand command)
    {
        Command = command;
        HelperMethods.SetLocalizedString(NameLabel, command.Name.ToString());
        HelperMethods.SetLocalizedString(DescriptionLabel, command.Description.ToString());
    }

    public override void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        base.UpdateUi(world, aggregators);

        bool onCooldown = !Game.Data.DebugData.NoAnimalUpkeep && IsOnCooldown(world);
        Button.interactable = !onCooldown && !world.IsGameOver;

        if (Button.Pressed() && Button.interactable)
        {
            world.Animal.LastHornCommand = Command.DesiredMovementState;
            SetOnCoolDown(world.Time.Time, Command.Cooldown, force: true);
        }
    }
}
