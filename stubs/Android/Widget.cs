// Stand-in for Mono.Android's views and widgets (Android.Views, Android.Widget, Android.Webkit): each keeps
// what the app sets and raises what a person does, for the stand-in phone to show and drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { Left = 3, Center = 17 }

    public enum TextAlignment { Inherit = 0, Center = 4 }

    public enum SoftInput { AdjustResize = 16 }

    public class View
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public bool Enabled { get; set; } = true;
        public View Parent { get; internal set; }
        public readonly List<View> Children = new List<View>();
        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        View Find(int id) => Id == id ? this : Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        /// <summary>
        /// Padding is dropped in this stub, unlike Android, where these values set the space inside
        /// the view's edges.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams
        {
            public const int MatchParent = -1, WrapContent = -2;
        }

        public void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }
    }

    /// <summary>
    /// Each method here does nothing in this stub, unlike Android, which applies the soft-input
    /// mode, window size and background.
    /// </summary>
    public class Window
    {
        public void SetSoftInputMode(SoftInput mode) { }
        public void SetLayout(int width, int height) { }
        public void SetBackgroundDrawableResource(int resid) { }
    }

    public class LayoutInflater
    {
        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);
        /// <summary>
        /// The root is ignored in this stub, which returns the inflated view unattached, unlike
        /// Android, where a non-null root gets the view added and is itself returned.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => Device.Inflate(resource, context);
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager { }
}

namespace Android.Widget
{
    public static class Widgets
    {
        /// <summary>The view that a layout's element names.</summary>
        public static View Create(string kind, Context context) => kind switch
        {
            "TextView" => new TextView(context),
            "EditText" => new EditText(context),
            "Button" => new Button(context),
            "RadioButton" => new RadioButton(context),
            "RadioGroup" => new RadioGroup(context),
            "Spinner" => new Spinner(context),
            "ImageView" => new ImageView(context),
            "TableLayout" => new TableLayout(context),
            "TableRow" => new TableRow(context),
            "WebView" => new Android.Webkit.WebView(context),
            "LinearLayout" or "ScrollView" => new LinearLayout(context),
            _ => throw new InvalidDataException("No such view in the layout: " + kind)
        };
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public float TextSize { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public GravityFlags Gravity { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        /// <summary>
        /// Spans are lost in this stub: the getter wraps plain Text and the setter keeps only the
        /// string, unlike Android, which keeps the formatting.
        /// </summary>
        public ISpanned TextFormatted
        {
            get => new Spanned(Text);
            set => Text = value.ToString();
        }

        /// <summary>
        /// The unit is ignored in this stub, which stores the raw number, unlike Android, which
        /// converts the size by the unit.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
        public void SetTextColor(Color color) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public InputTypes InputType { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                if (value && Parent is RadioGroup)
                    foreach (CompoundButton other in Parent.Children.OfType<CompoundButton>().Where(b => b != this)) other.isChecked = false;
            }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
    }

    public class ArrayAdapter
    {
        internal readonly IList Items;

        protected ArrayAdapter(IList items) { Items = items; }

        public int Count => Items.Count;
        public object GetItem(int position) => Items[position];
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(objects) { }
    }

    public class AdapterView : ViewGroup
    {
        ArrayAdapter adapter;

        public AdapterView(Context context) : base(context) { }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemClickEventArgs : ItemSelectedEventArgs
        {
            public ItemClickEventArgs(int position) : base(position) { }
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        /// <summary>A new adapter selects its first item, and the selection is announced once the view is laid out.</summary>
        public ArrayAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                SelectedItemPosition = 0;
                if (value?.Count > 0) Device.Post(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(0)));
            }
        }
        public int SelectedItemPosition { get; private set; }
        public long SelectedItemId => SelectedItemPosition;
        public object SelectedItem => adapter?.Count > 0 ? adapter.GetItem(SelectedItemPosition) : null;

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        public void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
    }

    public class GridLayout { }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        /// <summary>
        /// The duration is ignored in this stub, unlike Android, where it sets how long the toast
        /// shows.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.OnUi(() => Device.Toasts.Add(text));
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebView : View
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Page { get; private set; }

        /// <summary>Loads a page of the app's assets (file:///android_asset/...).</summary>
        public void LoadUrl(string url)
        {
            // Only asset URLs load in this stub, and they are reduced to the HTML's plain text,
            // while Android would load any URL and render the page.
            Url = url;
            const string assets = "file:///android_asset/";
            using Stream page = url.StartsWith(assets) ? Device.Asset("assets/" + url.Substring(assets.Length)) : null;
            Page = page == null ? "Web page not available" : Html.FromHtml(new StreamReader(page).ReadToEnd()).ToString();
        }

        /// <summary>
        /// The client is ignored in this stub, so ShouldOverrideUrlLoading is never called, unlike
        /// Android, which asks the client before loading a URL.
        /// </summary>
        public void SetWebViewClient(WebViewClient client) { }
    }
}
