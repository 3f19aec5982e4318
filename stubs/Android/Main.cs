// Part of the Android stand-in: the program's entry point, which launches the app's MainLauncher activity as Android does.
Android.Phone.Launch(typeof(Program).Assembly);
