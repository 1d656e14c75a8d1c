// The host's part and no more: build the app as MAUI would, and hand it to the console screen.
using DeathNotice;
using Microsoft.Maui.Hosting;

ConsoleHost.Run(MauiProgram.CreateMauiApp());
