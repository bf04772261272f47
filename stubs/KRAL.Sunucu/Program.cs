// Server stand-in for the CYRIVIA web API: `dotnet run --project stubs/KRAL.Sunucu -- --urls http://127.0.0.1:5080`.
SunucuUygulamasi.Olustur(args).Run();
