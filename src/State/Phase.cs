/*
 * Game phases, declared from Setup through Finished.
 */
namespace Averrunes.Engine.State;

public enum Phase
{
    Setup,
    Ready,
    Nourish,
    Draw,
    Main,
    Combat,
    End,
    Finished,
}
