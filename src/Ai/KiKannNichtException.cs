using System;
using Averrunes.Engine.Actions;

namespace Averrunes.Engine.Ai;

// KiKannNichtException macht die Entscheidung, die eine KI nicht geben kann, frueh und laut
// sichtbar: sie traegt die Entscheidung bis zum Aufrufer, der ablaufende Spielzug ist verloren.
// Nie kann eine nicht beantwortete Entscheidung stumm in ein normales Ende fallen und so eine
// KI-gegen-KI-Partie faelschlich als gewonnen werten.

/// <summary>
/// Wird geworfen, wenn eine KI eine Entscheidung bekommt, die sie nicht beantworten kann.
/// </summary>
public sealed class KiKannNichtException : Exception
{
    /// <summary>
    /// Erzeugt die Ausnahme fuer die offene Entscheidung, die die KI nicht beantworten kann.
    /// </summary>
    /// <param name="entscheidung">
    /// Die Entscheidung, die eine KI verweigert, und damit der Spielzug, den sie trug.
    /// </param>
    public KiKannNichtException(PendingDecision entscheidung)
        : base($"Die KI kann '{entscheidung.GetType().Name}' ({entscheidung.PromptKey}) nicht beantworten.")
    {
        // Kept so the caller can report which decision, and with it which turn, the AI refused.
        this.Entscheidung = entscheidung;
    }

    /// <summary>
    /// Haelt die Entscheidung, die eine KI verweigert, damit der Aufrufer sie samt ihrem Spielzug
    /// sichtbar melden kann.
    /// </summary>
    public PendingDecision Entscheidung { get; }
}
