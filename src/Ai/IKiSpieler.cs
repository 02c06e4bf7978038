using Averrunes.Engine.Actions;
using Averrunes.Engine.Effects;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Ai;

// Ein KiSpieler antwortet rein auf GameState + ICardEffects + PendingDecision.

public interface IKiSpieler
{
    // Liefert die Antwort als GameAction und ueberlaesst dem Aufrufer die Anwendung.
    GameAction Entscheide(GameState state, ICardEffects effects, PendingDecision entscheidung);
}
