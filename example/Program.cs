/*
 * Starts a WPF application with a window at screen position 200, 200, wires its events to console
 * output, sets its opacity and text, then runs it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Formulierer;

// Steht für das Programm, das das Fenster zeigt und seine Ereignisse behandelt.
static class Programm
{
    /// <summary>
    /// WPF requires the UI thread to be a single-threaded apartment, or creating the window fails.
    /// </summary>
    [STAThread]
    static void Main()
    {
        var app     = new Application();
        var fenster = new SchwebendFenster(Colors.White, Colors.Orange) { Left = 200, Top = 200 };
        fenster.Klick           += () => Console.WriteLine("Klick");
        fenster.LassoGeklickt   += () => Console.WriteLine("Lasso geklickt");
        fenster.PositionChanged += (x, y) => Console.WriteLine($"Neue Position: {x}, {y}");
        fenster.DateienGedropt  += dateien => Console.WriteLine($"Dateien: {string.Join(", ", dateien)}");
        fenster.TextGedropt     += text => Console.WriteLine($"Text: {text}");
        fenster.AktualisierOpacity(0.8);
        fenster.AktualisierText("B");
        // Run blocks until the window closes, so all setup must come before it.
        app.Run(fenster);
    }
}
