using System;
using GardaVia.SoS.Runtime;

// What an app does: run the root check and act on its answer.
Boolean rooted = XRFinder.XRFind();
Console.WriteLine(rooted ? "Signs of root access found." : "No signs of root access found.");
