// Stand-in for Android (Mono.Android): only the pieces that the app's Android head calls.
using System;
using System.IO;
using Android.Content;
using Android.OS;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        public string Path { get; private set; }

        /// <summary>
        /// Only the local path is kept, and strings that System.Uri rejects throw here, while
        /// Android's Uri.parse accepts any string.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri { Path = new System.Uri(uriString).LocalPath };
    }
}

namespace Android.Content
{
    public class Context
    {
    }

    public class ContentResolver
    {
        /// <summary>
        /// The URI's path is opened as a local file here, while Android's ContentResolver resolves
        /// the URI through its content provider.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }

    public class Intent
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";

        public string Action { get; private set; }
        public string Type { get; private set; }
        public string Title { get; private set; }
        public Android.Net.Uri Data { get; set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent { Action = target.Action, Type = target.Type, Title = title };
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        // Opens the activity that the intent asks for; on this phone, the gallery chooser.
        public void StartActivityForResult(Intent intent, int requestCode) => Phone.OpenChooser(this, intent, requestCode);

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.Views
{
    public class View
    {
        public View()
        {
        }

        public View(Context context)
        {
        }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }
    }

    public class ViewGroup : View
    {
        public class LayoutParams
        {
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : Android.Views.ViewGroup
    {
        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        string text;

        /// <summary>
        /// Context and duration are ignored here, and Show writes the text to the console instead
        /// of drawing a toast.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Phone.ShowToast(text);
    }
}
