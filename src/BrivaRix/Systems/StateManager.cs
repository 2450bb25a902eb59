/*
 * Owns the game State and the operations that change it: rebuilding stats, filling the build and
 * attack inventories, unlocking upgrades and switching UI states. Unlocking an upgrade records its
 * key, then rebuilds stats from configuration by applying each active upgrade in order, and then
 * rebuilds both inventories.
 */
namespace BrivaRix.Systems;

public class StateManager
{
    private WorldProvider wp;
    private Arch.Buffer.CommandBuffer _cmd;
    private Microsoft.Extensions.Configuration.IConfiguration _config;

    /// <summary>
    /// Map dimensions are kept in State, so that WorldProvider.LoadLevel can build a replacement
    /// manager with the same size.
    /// </summary>
    public StateManager(Microsoft.Extensions.Configuration.IConfiguration configuration, WorldProvider worldProvider, int mapWidth, int mapHeight)
    {
        wp = worldProvider;
        _cmd = new Arch.Buffer.CommandBuffer(Core.BufferSize);
        _config = configuration;

        State = new State(configuration);
        State.MapDimensions = new MapDimensions() { Height = mapHeight, Width = mapWidth };
    }

    public void ResetStats()
    {
        State.Stats = new(_config);
    }

    public void BuildInventory()
    {
        // Actions are re-initialized and both inventories emptied before refilling, so repeated
        // calls start from scratch. Only available actions are added, each sorted into an
        // inventory by its type.
        wp.InventoryActions.Initialize();
        State.AttackInventory.Clear();
        State.BuildInventory.Clear();

        foreach (var (_, action) in wp.InventoryActions.Actions)
        {
            if (action.Available)
            {
                AddInventoryAction(action);
            }
        }
    }

    public void UnlockUpgrade(Upgrade.IUnlockable upgrade, bool active = true)
    {
        State.UnlockedUpgrades.Add(upgrade.Key);
        if (active)
        {
            State.ActiveUpgrades.Add(upgrade.Key);
        }
        ApplyUpgrades();
        BuildInventory();
    }

    public void UnlockUpgrade(string key, bool active = true)
    {
        var upgrade = wp.Upgrades.AvailableUpgrades[key];
        UnlockUpgrade(upgrade, active);
    }

    public void ApplyUpgrades()
    {
        // Stats start over from configuration, discarding earlier changes, before each active
        // upgrade's Unlock modifies them.
        State.Stats = new(_config);
        State.ActiveUpgrades.ForEach(upgrade =>
        {
            
            wp.Upgrades.AvailableUpgrades[upgrade].Unlock(State.Stats);
        });
    }

    public State State { get; set; }

    public Inventory CurrentInventory()
    {
        // The build inventory wins when both inventories are shown, and it is also the fallback
        // when neither is.
        if(wp.ShowBuildInventory)
            return State.BuildInventory;
        if(wp.ShowFightInventory)
            return State.AttackInventory;
        return State.BuildInventory;
    }

    public bool IsPaused() => State.UIState == UIState.Paused;
    public bool InMainMenu() => State.UIState == UIState.Menu;

    public void TogglePauseMenu()
    {
        // Only Level and Paused swap; any other UI state, such as Menu, is left unchanged.
        if(State.UIState == UIState.Paused)
        {
            State.UIState = UIState.Level;
        }
        else if(State.UIState == UIState.Level)
        {
            State.UIState = UIState.Paused;
        }
    }

    public void GoToMainMenu()
    {
        // The early return skips reloading the menu background level when the menu is already
        // showing.
        if(State.UIState == UIState.Menu)
            return;
        wp.LoadLevel(new MainMenuBackgroundLevel(wp));
        State.UIState = UIState.Menu;
    }
    

    public void Continue()
    {
        State.UIState = UIState.Level;
    }

    public void AddInventoryAction(string key)
    {
        InventoryAction? action = null;
        // The exact key is tried first, then the key with the suffix appended, for example Wall
        // and then WallInventoryAction. An unknown key is ignored.
        if(wp.InventoryActions.Actions.ContainsKey(key))
            action = wp.InventoryActions.Actions[key];
        else if(wp.InventoryActions.Actions.ContainsKey(key+"InventoryAction"))
            action = wp.InventoryActions.Actions[key+"InventoryAction"];
        
        if(action == null)
            return;
        AddInventoryAction(action);
    }
    
    public void AddInventoryAction(InventoryAction action)
    {
        // Types other than Attack and Build are dropped without error.
        switch (action.Type())
        {
            case BrivaRix.Inventory.InventoryActionType.Attack:
                State.AttackInventory.AddItem(action);
                break;
            case BrivaRix.Inventory.InventoryActionType.Build:
                State.BuildInventory.AddItem(action);
                break;
            default:
                break;
        }
    }
}
