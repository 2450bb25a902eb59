/*
 * Shows the upgrade-choice screen between waves and moves the level into its build phase. Whenever
 * no choices are held, Update asks the upgrade provider for options based on the upgrades already
 * unlocked, then builds one centered card per option, each with a choose button. The overlay is
 * visible only while the level is in its UnlockScreen state and there is something to choose.
 * Choosing unlocks the upgrade, starts the build phase and clears every card. The emptied list
 * makes the next Update fetch a fresh set right away, which stays hidden until the next unlock
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Upgrade;
using GeonBit.UI;
using GeonBit.UI.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;

namespace BrivaRix.UI;

public class AfterWaveInfo : Entity
{
    private Systems.WorldProvider _wp;
    private WaveLevel _level;
    private Panel _backgroundPanel { get; set; }

    List<IUnlockable> _upgradeChoices = new List<IUnlockable>();
    List<UpgradeCard> _upgradeCards = new List<UpgradeCard>();
    
    public AfterWaveInfo(Systems.WorldProvider wp, WaveLevel level)
    {
        _wp = wp;
        _level = level;
        
        Size = new Vector2(0, 0);
        Visible = false;
        Anchor = Anchor.TopLeft;
        
        
        _backgroundPanel = new Panel(new Vector2(0, 0), skin: PanelSkin.None, anchor: Anchor.TopLeft);
        _backgroundPanel.Padding = Vector2.Zero;
        _backgroundPanel.FillColor = Color.Black;
        _backgroundPanel.Opacity = 50;
        AddChild(_backgroundPanel, addToBeginning: false);

    }
    
    public override void Update(ref Entity targetEntity, ref Entity dragTargetEntity, ref bool wasEventHandled,
        Point scrollVal)
    {
        // Once the level is done, nothing here or in the child entities updates any more.
        if (_level.Done)
        {
            return;
        }
        
        if (_wp.Config.GetValue<bool>("Debug:AllowUnlockReroll"))
        {
            // This check runs on every frame the key is held, so each held frame throws away the
            // cards and draws a new set of choices.
            if (_wp.InputManager.GetViewportKeyboardState().IsKeyDown(Keys.F10))
            {
                _upgradeChoices = new List<IUnlockable>();
                _upgradeCards = new List<UpgradeCard>();
                // ClearChildren also removes the dark background panel, so it is added back first
                // to keep it behind the cards.
                ClearChildren();
                AddChild(_backgroundPanel, addToBeginning: false);
            }
        }

        if (_upgradeChoices.Count == 0)
        {
            _upgradeChoices = _wp.Upgrades.UpgradeChoices(_wp.StateManager.State.UnlockedUpgrades);
            CreateUpgradeCards();
        }
        
        Visible = _level.State == Systems.LevelState.UnlockScreen && _upgradeChoices.Count > 0;
            
        // When the provider returns no choices, the unlock screen is skipped and building starts
        // at once.
        if (_level.State == Systems.LevelState.UnlockScreen && _upgradeChoices.Count <= 0)
        {
            _level.StartBuild();
        }
       
        wasEventHandled = false;
        base.Update(ref targetEntity, ref dragTargetEntity, ref wasEventHandled, scrollVal);
    }

    void CreateUpgradeCards()
    {
        int numCards = _upgradeChoices.Count;
        // Each card is a quarter of this entity's pixel width, and that width is also the spacing
        // step used below.
        int cardWidth = (int)(CalcActualSizeInPixels(Size).X * 0.25f);
        
        for (int i = 0; i < numCards; i++)
        {
            var upgrade = _upgradeChoices[i];
            var upgradeCard = new UpgradeCard(_wp, upgrade, _level, new Vector2(0.25f, 0.6f), Anchor.Center);
            // Centers the row around zero. With 3 cards, the indices give multipliers of -1, 0 and
            // +1 times (cardWidth + spacing); with 2 cards they give -0.5 and +0.5.
            int offset = (int) (((i - ((numCards - 1) / 2f))) * (cardWidth + upgradeCard.SpaceAfter.X));
            upgradeCard.Offset = new Vector2(offset, 0);
            _upgradeCards.Add(upgradeCard);
            AddChild(upgradeCard, addToBeginning: false);
            
            var chooseButton = new ImageButton(_wp, "choosebutton");
            // upgrade is declared inside the loop, so each button's handler captures its own
            // card's upgrade.
            chooseButton.OnClick = (Entity e) =>
            {
                _wp.StateManager.UnlockUpgrade(upgrade);
                _level.StartBuild();
                // Emptying the list makes the next Update fetch a new set of choices ahead of the
                // next unlock screen.
                _upgradeChoices = new List<IUnlockable>();
                _upgradeCards = new List<UpgradeCard>();
                ClearChildren();
                AddChild(_backgroundPanel, addToBeginning: false);
            };
            chooseButton.Anchor = Anchor.AutoCenter;
            chooseButton.SetImageSize(new Vector2(cardWidth * 0.7f, cardWidth * 0.15f));
            
            upgradeCard.AddChild(chooseButton, addToBeginning: false);
        }
    }
}
