// Plays the game in a terminal, one line of input at a time; Application.Quit or the end of the input ends it.
using System;
using UnityEngine;

Console.WriteLine("Entrée : suivant (Jump) | esc : pause (Cancel) | un numéro : cliquer ce bouton");
Scenes.Start();
Console.Write(Scenes.Screen());
for (string line; !Application.quitRequested && (line = Console.ReadLine()) != null;)
{
    Scenes.Step(line.Trim());
    if (!Application.quitRequested) Console.Write(Scenes.Screen());
}
