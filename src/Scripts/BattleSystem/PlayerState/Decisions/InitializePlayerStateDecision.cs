/*
 * Routes a player's starting deck, items and boss phases into the player 1 or player 2 state
 * through its setters, which make that state the owner of each creature and item, then flags the
 * state initialized.
 */
using System.Collections.Generic;

public class InitializePlayerStateDecision : AbstractDecision  {
    
    public List<CreatureInstance> deck;
    public List<ItemInstance> items;
    public List<PlayerState.BossPhase> bossPhases;
    public bool isPlayer1 = true;
    
    public InitializePlayerStateDecision(bool isPlayer1, List<CreatureInstance> deck, List<ItemInstance> items, List<PlayerState.BossPhase> bossPhases)
    {
        this.isPlayer1 = isPlayer1;
        this.deck = deck;
        this.items = items;
        this.bossPhases = bossPhases;
    }
    public override void ApplyDecision(BattleState state) {
        var playerState = isPlayer1 ? state.Player1State : state.Player2State;
        playerState.SetDrawPile(deck);
        playerState.SetItems(items);
        playerState.SetBossPhases(bossPhases);
        playerState.initialized = true;
    }
}
