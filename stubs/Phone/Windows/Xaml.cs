// Stand-in for the phone platform: the XAML parser behind Application.LoadComponent and XamlReader.Load.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        /// <summary>Builds the object tree of a XAML text.</summary>
        public static object Load(string xaml) => Xaml.XamlLoader.Load(xaml, null, null);
    }
}

namespace System.Windows.Xaml
{
    /// <summary>Converts attribute strings and bound values to a property's type.</summary>
    internal static class ValueConverter
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static object Convert(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null || value == DependencyProperty.UnsetValue) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (value is string s) return FromString(s.Trim(), under);
                if (under == typeof(string)) return value.ToString();
                if (under.IsEnum) return Enum.ToObject(under, value);
                if (value is Color c && typeof(Brush).IsAssignableFrom(under)) return new SolidColorBrush(c);
                if (value is Uri u && typeof(ImageSource).IsAssignableFrom(under)) return new BitmapImage(u);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(under)) return System.Convert.ChangeType(value, under, Inv);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException) { }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        static double[] Numbers(string s) => s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Double(x)).ToArray();
        static double Double(string s) => s == "Auto" ? double.NaN : s == "Infinity" ? double.PositiveInfinity : double.Parse(s, NumberStyles.Float, Inv);

        internal static object FromString(string s, Type t)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(double)) return Double(s);
            if (t == typeof(float)) return (float)Double(s);
            if (t == typeof(int)) return int.Parse(s, Inv);
            if (t == typeof(long)) return long.Parse(s, Inv);
            if (t == typeof(byte)) return byte.Parse(s, Inv);
            if (t == typeof(char)) return s[0];
            if (t == typeof(Thickness)) { var n = Numbers(s); return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]); }
            if (t == typeof(CornerRadius)) { var n = Numbers(s); return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]); }
            if (t == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : Double(s.TrimEnd('*')), GridUnitType.Star);
                return new GridLength(Double(s));
            }
            if (t == typeof(Point)) { var n = Numbers(s); return new Point(n[0], n[1]); }
            if (t == typeof(Size)) { var n = Numbers(s); return new Size(n[0], n[1]); }
            if (t == typeof(Rect)) { var n = Numbers(s); return new Rect(n[0], n[1], n[2], n[3]); }
            if (t == typeof(Color)) return ParseColor(s);
            if (typeof(Brush).IsAssignableFrom(t)) return new SolidColorBrush(ParseColor(s));
            if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(t)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (t == typeof(FontFamily)) return new FontFamily(s);
            if (t == typeof(FontWeight)) return typeof(FontWeights).GetProperty(s).GetValue(null);
            if (t == typeof(FontStretch)) return typeof(FontStretches).GetProperty(s)?.GetValue(null) ?? FontStretches.Normal;
            if (t == typeof(FontStyle)) return typeof(FontStyles).GetProperty(s)?.GetValue(null) ?? FontStyles.Normal;
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, Inv);
            if (t == typeof(Duration)) return s == "Automatic" ? Duration.Automatic : s == "Forever" ? Duration.Forever : new Duration(TimeSpan.Parse(s, Inv));
            if (t == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(s, Inv));
            if (t == typeof(RepeatBehavior)) return s == "Forever" ? RepeatBehavior.Forever : new RepeatBehavior(Double(s.TrimEnd('x')));
            if (t == typeof(PropertyPath)) return new PropertyPath(s);
            if (t == typeof(PointCollection))
            {
                var n = Numbers(s);
                var pc = new PointCollection();
                for (int i = 0; i + 1 < n.Length; i += 2) pc.Add(new Point(n[i], n[i + 1]));
                return pc;
            }
            if (t == typeof(Input.InputScope))
                return new Input.InputScope { Names = { new Input.InputScopeName { NameValue = Enum.TryParse<Input.InputScopeNameValue>(s, out var v) ? v : Input.InputScopeNameValue.Default } } };
            if (typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(s, t, Inv);
            throw new FormatException("No conversion from text to " + t.Name);
        }

        internal static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                var h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(ch => new string(ch, 2)));
                if (h.Length == 6) h = "FF" + h;
                uint v = uint.Parse(h, NumberStyles.HexNumber, Inv);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null) return (Color)p.GetValue(null);
            throw new FormatException("Unknown color " + s);
        }
    }

    /// <summary>The XAML of a template, kept with where it came from, built again on each use.</summary>
    internal sealed class XamlTemplateContent
    {
        internal XElement Node;
        internal XamlLoader.Context Outer;
        internal List<object> Scopes;

        internal UIElement Build(DependencyObject templatedParent)
        {
            if (Node == null) return null;
            var ctx = new XamlLoader.Context { Root = Outer.Root, Assembly = Outer.Assembly, TemplatedParent = templatedParent };
            ctx.Scopes.AddRange(Scopes);
            var built = XamlLoader.Build(Node, ctx, null) as UIElement;
            if (built != null) built.NameScope = ctx.Names;
            XamlLoader.Finish(ctx);
            return built;
        }
    }

    internal static class XamlLoader
    {
        const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Documents",
            "System.Windows.Data", "System.Windows.Input", "System.Windows.Navigation",
        };
        static readonly Dictionary<(string, string), Type> typeCache = new Dictionary<(string, string), Type>();

        internal sealed class Context
        {
            internal object Root;
            internal Assembly Assembly;
            internal DependencyObject TemplatedParent;
            internal Dictionary<string, object> Names = new Dictionary<string, object>();
            internal List<DependencyObject> Created = new List<DependencyObject>();
            /// <summary>Objects being built, outermost first (resources are looked up through them).</summary>
            internal List<object> Scopes = new List<object>();
            internal Type StyleTarget;
        }

        // ---------- entry points ----------

        internal static void LoadComponent(object component, Uri uri)
        {
            var text = ReadText(uri, component.GetType().Assembly);
            if (text == null) throw new IOException("XAML resource not found: " + uri);
            Load(text, component, component.GetType().Assembly);
        }

        internal static void LoadInto(ResourceDictionary dictionary, Uri uri)
        {
            var text = ReadText(uri, Application.Current?.GetType().Assembly);
            if (text != null) Load(text, dictionary, Application.Current?.GetType().Assembly);
        }

        internal static object Load(string xaml, object component, Assembly assembly)
        {
            var doc = XDocument.Parse(xaml);
            var ctx = new Context { Root = component, Assembly = assembly };
            var result = Build(doc.Root, ctx, component);
            if (ctx.Root == null) ctx.Root = result;
            if (result is UIElement u) u.NameScope = ctx.Names;
            if (component != null) SetFields(component, ctx.Names);
            Finish(ctx);
            return result;
        }

        internal static void Finish(Context ctx)
        {
            foreach (var d in ctx.Created) d.RefreshBindings();
        }

        static void SetFields(object component, Dictionary<string, object> names)
        {
            foreach (var kv in names)
            {
                var f = component.GetType().GetField(kv.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null && f.FieldType.IsInstanceOfType(kv.Value)) f.SetValue(component, kv.Value);
            }
        }

        /// <summary>Opens "/Assembly;component/path" from that assembly's resources, or a path of the program's.</summary>
        internal static Stream OpenResource(Uri uri, Assembly fallback = null)
        {
            string s = uri.OriginalString;
            Assembly asm = fallback ?? Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
            string path = s;
            int comp = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (comp >= 0)
            {
                string name = s.Substring(0, comp).TrimStart('/');
                asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? TryLoad(name) ?? asm;
                path = s.Substring(comp + ";component/".Length);
            }
            path = path.Split('?')[0].TrimStart('/');
            if (asm != null)
            {
                string want = "/" + asm.GetName().Name + ";component/" + path;
                var res = asm.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, want, StringComparison.OrdinalIgnoreCase));
                if (res != null) return asm.GetManifestResourceStream(res);
            }
            var file = Path.Combine(AppContext.BaseDirectory, path.Replace('/', Path.DirectorySeparatorChar));
            return File.Exists(file) ? File.OpenRead(file) : null;
        }

        static Assembly TryLoad(string name)
        {
            try { return Assembly.Load(new AssemblyName(name)); } catch (IOException) { return null; } catch (BadImageFormatException) { return null; }
        }

        static string ReadText(Uri uri, Assembly fallback)
        {
            using (var s = OpenResource(uri, fallback))
                return s == null ? null : new StreamReader(s).ReadToEnd();
        }

        static readonly Dictionary<Assembly, ResourceDictionary> themes = new Dictionary<Assembly, ResourceDictionary>();

        /// <summary>The default style of a control type: from Themes/generic.xaml of the type's assembly.</summary>
        internal static Style ThemeStyle(Type key)
        {
            var asm = key.Assembly;
            if (!themes.TryGetValue(asm, out var dict))
            {
                var text = ReadText(new Uri("/" + asm.GetName().Name + ";component/Themes/generic.xaml", UriKind.Relative), asm);
                themes[asm] = dict = text == null ? null : Load(text, new ResourceDictionary(), asm) as ResourceDictionary;
            }
            return dict != null && dict.TryFind(key, out var s) ? s as Style : null;
        }

        // ---------- types and properties ----------

        internal static Type ResolveType(string xmlns, string name, Assembly preferred)
        {
            lock (typeCache)
                if (typeCache.TryGetValue((xmlns, name), out var cached)) return cached;
            Type found = null;
            IEnumerable<string> namespaces;
            string asmName = null;
            if (xmlns.StartsWith("clr-namespace:"))
            {
                var parts = xmlns.Substring(14).Split(';');
                namespaces = new[] { parts[0] };
                asmName = parts.Skip(1).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9);
            }
            else if (xmlns.StartsWith("http://schemas.microsoft.com/winfx/2006/xaml/presentation") || xmlns.StartsWith("http://schemas.microsoft.com/client/2007"))
                namespaces = PresentationNamespaces;
            else if (xmlns == "http://schemas.microsoft.com/expression/2010/interactivity") namespaces = new[] { "System.Windows.Interactivity" };
            else if (xmlns == "http://schemas.microsoft.com/expression/2010/interactions") namespaces = new[] { "Microsoft.Expression.Interactivity.Core" };
            else return null;
            if (asmName != null) TryLoad(asmName);
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == preferred ? 0 : a.GetName().Name == asmName ? 1 : 2).ToList();
            foreach (var ns in namespaces)
            {
                foreach (var a in assemblies)
                {
                    found = a.GetType(ns + "." + name, false);
                    if (found != null) break;
                }
                if (found != null) break;
            }
            lock (typeCache) typeCache[(xmlns, name)] = found;
            return found;
        }

        static Type ResolveTypeName(XElement scope, string qualified, Context ctx)
        {
            if (qualified.StartsWith("{")) qualified = qualified.Trim('{', '}').Replace("x:Type", "").Trim();
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ns == null ? null : ResolveType(ns.NamespaceName, qualified.Substring(colon + 1), ctx.Assembly);
        }

        /// <summary>The dependency property "Name" or "Owner.Name" as seen from the type.</summary>
        internal static DependencyProperty FindProperty(Type type, string name)
        {
            name = name.Trim('(', ')');
            int dot = name.LastIndexOf('.');
            string owner = dot < 0 ? null : name.Substring(0, dot);
            if (owner != null && owner.Contains(":")) owner = owner.Substring(owner.IndexOf(':') + 1);
            string prop = name.Substring(dot + 1);
            var dp = DependencyProperty.Find(type, prop);
            if (dp != null || owner == null) return dp;
            var ownerType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => PresentationNamespaces.Select(n => a.GetType(n + "." + owner, false))).FirstOrDefault(t => t != null);
            return ownerType == null ? null : DependencyProperty.Find(ownerType, prop);
        }

        /// <summary>The attached property Owner.Name: registered by the owner, or held in its static NameProperty field (registered by another type).</summary>
        static DependencyProperty AttachedProperty(Type owner, string prop) =>
            DependencyProperty.Find(owner, prop) ?? owner.GetField(prop + "Property", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as DependencyProperty;

        static string ContentPropertyName(Type t)
        {
            var attr = t.GetCustomAttributes(typeof(ContentPropertyAttribute), true).OfType<ContentPropertyAttribute>().FirstOrDefault();
            if (attr != null) return attr.Name;
            foreach (var n in new[] { "Content", "Children", "Items", "Child" }) if (t.GetProperty(n) != null) return n;
            return null;
        }

        // ---------- building ----------

        internal static object Build(XElement el, Context ctx, object existing)
        {
            var type = existing?.GetType() ?? ResolveType(el.Name.NamespaceName, el.Name.LocalName, ctx.Assembly);
            if (el.Name.NamespaceName == XamlNs)
            {
                if (el.Name.LocalName == "String") return el.Value;
                if (el.Name.LocalName == "Double") return double.Parse(el.Value, CultureInfo.InvariantCulture);
                if (el.Name.LocalName == "Boolean") return bool.Parse(el.Value);
                return null;
            }
            if (type == null) return null;
            object obj = existing;
            if (obj == null)
            {
                if (type == typeof(string)) return el.Value;
                // a value written as the element's text: <sys:Int32>12</sys:Int32>, <Thickness>4,0</Thickness>, <FontFamily>Segoe WP</FontFamily>
                if ((type.IsValueType || type == typeof(FontFamily)) && !el.HasElements && !string.IsNullOrWhiteSpace(el.Value)) return ValueConverter.Convert(el.Value, type);
                try { obj = Activator.CreateInstance(type, true); }
                catch (Exception e) when (e is MissingMethodException || e is MemberAccessException) { return null; }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            if (obj is DependencyObject created) ctx.Created.Add(created);
            if (obj is Timeline tl) tl.NameScopeElement = ctx.Scopes.OfType<FrameworkElement>().LastOrDefault() ?? ctx.Root as FrameworkElement;

            if (obj is FrameworkTemplate template)
            {
                var tt = el.Attribute("TargetType");
                if (tt != null && obj is ControlTemplate ct) ct.TargetType = ResolveTypeName(el, tt.Value, ctx);
                var key = el.Attribute(XName.Get("Key", XamlNs));
                template.Content = new XamlTemplateContent { Node = el.Elements().FirstOrDefault(), Outer = ctx, Scopes = ctx.Scopes.ToList() };
                return obj;
            }

            var savedStyle = ctx.StyleTarget;
            if (obj is Style style)
            {
                var tt = el.Attribute("TargetType");
                if (tt != null) ctx.StyleTarget = style.TargetType = ResolveTypeName(el, tt.Value, ctx);
            }
            ctx.Scopes.Add(obj);
            try
            {
                // property elements that hold resources first, so attributes can refer to them
                foreach (var child in el.Elements().Where(c => c.Name.LocalName.EndsWith(".Resources"))) SetPropertyElement(obj, child, ctx);
                foreach (var a in el.Attributes()) SetAttribute(obj, el, a, ctx);
                var content = new List<object>();
                foreach (var node in el.Nodes())
                {
                    if (node is XElement c)
                    {
                        if (c.Name.LocalName.Contains(".")) { if (!c.Name.LocalName.EndsWith(".Resources")) SetPropertyElement(obj, c, ctx); continue; }
                        var built = Build(c, ctx, null);
                        if (built != null)
                        {
                            if (obj is IDictionary dict) AddToDictionary(dict, c, built);
                            else content.Add(built);
                        }
                    }
                    else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value)) content.Add(text.Value.Trim());
                }
                // the content property is the written element's (a component's own [ContentProperty] is for its users)
                if (content.Count > 0) SetContent(obj, content, ctx, existing == null ? type : ResolveType(el.Name.NamespaceName, el.Name.LocalName, ctx.Assembly) ?? type);
            }
            finally
            {
                ctx.Scopes.RemoveAt(ctx.Scopes.Count - 1);
                ctx.StyleTarget = savedStyle;
            }
            return obj;
        }

        static void AddToDictionary(IDictionary dict, XElement c, object built)
        {
            var key = c.Attribute(XName.Get("Key", XamlNs))?.Value ?? c.Attribute(XName.Get("Name", XamlNs))?.Value;
            object k = (object)key ?? (built as Style)?.TargetType;
            if (k != null) dict[k] = built;
        }

        static void SetContent(object obj, List<object> content, Context ctx, Type written)
        {
            var name = ContentPropertyName(written);
            if (obj is TextBlock tb) { foreach (var c in content) tb.Inlines.Add(c as Documents.Inline ?? new Documents.Run { Text = c.ToString() }); return; }
            if (name == null) { if (obj is IList list) foreach (var c in content) list.Add(c); return; }
            var p = obj.GetType().GetProperty(name);
            if (p == null) return;
            var current = p.GetValue(obj);
            if (current is IList items && !(p.PropertyType == typeof(object)))
            {
                foreach (var c in content) if (c != null) items.Add(c);
                return;
            }
            if (p.CanWrite) SetMember(obj, name, content[0], ctx);
        }

        static void SetPropertyElement(object obj, XElement pe, Context ctx)
        {
            string local = pe.Name.LocalName;
            int dot = local.IndexOf('.');
            string prop = local.Substring(dot + 1);
            var ownerType = ResolveType(pe.Name.NamespaceName, local.Substring(0, dot), ctx.Assembly);
            var values = pe.Elements().Select(c => (node: c, value: Build(c, ctx, null))).Where(v => v.value != null).ToList();
            string text = pe.HasElements ? null : pe.Value.Trim();
            var clr = obj.GetType().GetProperty(prop);
            // an attached collection (VisualStateManager.VisualStateGroups, Interaction.Behaviors)
            if ((clr == null || ownerType != null && !ownerType.IsInstanceOfType(obj)) && ownerType != null && obj is DependencyObject d)
            {
                var getter = ownerType.GetMethod("Get" + prop, BindingFlags.Public | BindingFlags.Static);
                if (getter != null && typeof(IList).IsAssignableFrom(getter.ReturnType) && getter.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                {
                    var list = (IList)getter.Invoke(null, new object[] { obj });
                    foreach (var v in values) list.Add(v.value);
                    return;
                }
                var dp = AttachedProperty(ownerType, prop);
                if (dp != null && values.Count > 0) d.SetValue(dp, ValueConverter.Convert(values[0].value, dp.PropertyType));
                else if (values.Count > 0) SetAttached(ownerType, prop, obj, values[0].value);
                return;
            }
            if (clr == null) return;
            var current = clr.GetIndexParameters().Length == 0 ? clr.GetValue(obj) : null;
            if (current is ResourceDictionary rd && !(values.Count == 1 && values[0].value is ResourceDictionary))
            {
                foreach (var v in values) AddToDictionary(rd, v.node, v.value);
                return;
            }
            if (current is IList list2 && !(values.Count == 1 && clr.PropertyType.IsInstanceOfType(values[0].value) && clr.CanWrite))
            {
                foreach (var v in values) list2.Add(v.value);
                return;
            }
            if (obj is Setter setter && prop == "Value") { setter.Value = values.Count > 0 ? values[0].value : text; return; }
            if (values.Count > 0) SetMember(obj, prop, values[0].value, ctx);
            else if (!string.IsNullOrEmpty(text)) SetMember(obj, prop, text, ctx);
        }

        static void SetAttribute(object obj, XElement el, XAttribute a, Context ctx)
        {
            if (a.IsNamespaceDeclaration) return;
            string ns = a.Name.NamespaceName, local = a.Name.LocalName;
            if (ns == XamlNs)
            {
                if (local == "Name") Register(obj, a.Value, ctx);
                return;
            }
            if (ns.Length > 0 && !ns.StartsWith("clr-namespace:") && !ns.StartsWith("http://schemas.microsoft.com/winfx/2006/xaml/presentation")) return; // designer (d:, mc:)
            if (obj is Style && local == "TargetType") return;
            if (obj is Setter setter)
            {
                if (local == "Property")
                {
                    setter.Property = ctx.StyleTarget == null ? null : FindProperty(ctx.StyleTarget, a.Value);
                    if (setter.Property == null) setter.PropertyName = a.Value;
                    return;
                }
                if (local == "Value") { var v = a.Value.StartsWith("{") ? Markup(a.Value, el, ctx, null) : a.Value; if (v != DependencyProperty.UnsetValue) setter.Value = v; return; }
            }
            if (local == "Name" && obj is FrameworkElement) { Register(obj, a.Value, ctx); return; }

            // attached property: Owner.Property
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveType(ns.Length > 0 ? ns : el.GetDefaultNamespace().NamespaceName, local.Substring(0, dot), ctx.Assembly);
                if (owner == null || !(obj is DependencyObject d)) return;
                string prop = local.Substring(dot + 1);
                var dp = AttachedProperty(owner, prop);
                object value = a.Value.StartsWith("{") && !a.Value.StartsWith("{}") ? Markup(a.Value, el, ctx, dp?.PropertyType) : a.Value;
                if (value == DependencyProperty.UnsetValue) return;
                if (dp != null)
                {
                    if (value is Binding b) d.SetBindingExpression(dp, new BindingExpression(b) { TemplatedParent = ctx.TemplatedParent });
                    else d.SetValue(dp, ValueConverter.Convert(value, dp.PropertyType));
                    return;
                }
                if (!(value is Binding)) SetAttached(owner, prop, obj, value);
                return;
            }

            var evt = obj.GetType().GetEvent(local);
            if (evt != null) { AddHandler(obj, evt, a.Value, ctx); return; }
            if (a.Value.StartsWith("{") && !a.Value.StartsWith("{}"))
            {
                var dp = obj is DependencyObject ? DependencyProperty.Find(obj.GetType(), local) : null;
                var value = Markup(a.Value, el, ctx, dp?.PropertyType ?? obj.GetType().GetProperty(local)?.PropertyType);
                if (value == DependencyProperty.UnsetValue) return;
                if (value is Binding b)
                {
                    if (dp != null) ((DependencyObject)obj).SetBindingExpression(dp, new BindingExpression(b) { TemplatedParent = ctx.TemplatedParent });
                    else if (obj.GetType().GetProperty(local)?.PropertyType == typeof(Binding)) SetMember(obj, local, b, ctx);
                    return;
                }
                SetMember(obj, local, value, ctx);
                return;
            }
            SetMember(obj, local, a.Value.StartsWith("{}") ? a.Value.Substring(2) : a.Value, ctx);
        }

        /// <summary>An attached value without a dependency property: through the owner's static Set method.</summary>
        static void SetAttached(Type owner, string prop, object obj, object value)
        {
            var setterMethod = owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
            var ps = setterMethod?.GetParameters();
            if (ps != null && ps.Length == 2 && ps[0].ParameterType.IsInstanceOfType(obj))
                setterMethod.Invoke(null, new[] { obj, ValueConverter.Convert(value, ps[1].ParameterType) });
        }

        static void Register(object obj, string name, Context ctx)
        {
            if (obj is FrameworkElement fe) fe.Name = name;
            else obj.GetType().GetProperty("Name")?.SetMethod?.Invoke(obj, new object[] { name });
            ctx.Names[name] = obj;
        }

        static void SetMember(object obj, string name, object value, Context ctx)
        {
            if (obj is DependencyObject d)
            {
                var dp = DependencyProperty.Find(obj.GetType(), name);
                if (dp != null && obj.GetType().GetProperty(name)?.CanWrite != false)
                {
                    d.SetValue(dp, ValueConverter.Convert(value is string s && dp.PropertyType == typeof(Type) ? null : value, dp.PropertyType));
                    return;
                }
            }
            var p = obj.GetType().GetProperty(name);
            if (p == null || !p.CanWrite || p.GetIndexParameters().Length > 0) return;
            if (p.PropertyType == typeof(Type) && value is string tn) value = ResolveTypeName(new XElement("x"), tn, ctx);
            try { p.SetValue(obj, ValueConverter.Convert(value, p.PropertyType)); }
            catch (TargetInvocationException) { }
        }

        static void AddHandler(object obj, EventInfo evt, string method, Context ctx)
        {
            var root = ctx.Root;
            if (root == null) return;
            var m = root.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == 2);
            if (m == null) return;
            var d = Delegate.CreateDelegate(evt.EventHandlerType, root, m, false);
            if (d != null) evt.AddEventHandler(obj, d);
        }

        // ---------- markup extensions ----------

        /// <summary>Evaluates "{Binding ...}", "{StaticResource key}", "{TemplateBinding X}", "{x:Null}", "{RelativeSource Self}".</summary>
        static object Markup(string text, XElement el, Context ctx, Type targetType)
        {
            var (name, positional, named) = ParseMarkup(text);
            int colon = name.IndexOf(':');
            string bare = colon < 0 ? name : name.Substring(colon + 1);
            switch (bare)
            {
                case "Null": return null;
                case "StaticResource": return FindResource(positional.FirstOrDefault() ?? (named.TryGetValue("ResourceKey", out var rk) ? rk : null), ctx);
                case "RelativeSource": return new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), positional.FirstOrDefault() ?? named["Mode"]));
                case "TemplateBinding": return new Binding(positional.FirstOrDefault()) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) };
                case "Binding":
                    var b = new Binding(positional.FirstOrDefault());
                    foreach (var kv in named)
                    {
                        string v = kv.Value;
                        switch (kv.Key)
                        {
                            case "Path": b.Path = new PropertyPath(v); break;
                            case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), v); break;
                            case "Converter": b.Converter = Markup(v, el, ctx, null) as IValueConverter; break;
                            case "ConverterParameter": b.ConverterParameter = Nested(v, el, ctx); break;
                            case "Source": b.Source = Nested(v, el, ctx); break;
                            case "ElementName": b.ElementName = v; break;
                            case "RelativeSource": b.RelativeSource = Markup(v, el, ctx, null) as RelativeSource; break;
                            case "UpdateSourceTrigger": b.UpdateSourceTrigger = (UpdateSourceTrigger)Enum.Parse(typeof(UpdateSourceTrigger), v); break;
                            case "StringFormat": b.StringFormat = v; break;
                            case "FallbackValue": b.FallbackValue = Nested(v, el, ctx); break;
                            case "TargetNullValue": b.TargetNullValue = Nested(v, el, ctx); break;
                            case "ValidatesOnExceptions": b.ValidatesOnExceptions = bool.Parse(v); break;
                            case "NotifyOnValidationError": b.NotifyOnValidationError = bool.Parse(v); break;
                        }
                    }
                    return b;
                case "Static":
                    var parts = (positional.FirstOrDefault() ?? "").Split('.');
                    var t = parts.Length == 2 ? ResolveTypeName(el, parts[0], ctx) : null;
                    return t?.GetProperty(parts[1], BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? t?.GetField(parts[1], BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                default: return null;
            }
        }

        /// <summary>A binding's setting: text, or a nested markup extension (a missing resource gives null).</summary>
        static object Nested(string v, XElement el, Context ctx)
        {
            if (!v.StartsWith("{")) return v;
            var r = Markup(v, el, ctx, null);
            return r == DependencyProperty.UnsetValue ? null : r;
        }

        static object FindResource(string key, Context ctx)
        {
            if (key == null) return null;
            for (int i = ctx.Scopes.Count - 1; i >= 0; i--)
            {
                var s = ctx.Scopes[i];
                if (s is ResourceDictionary rd && rd.TryFind(key, out var v)) return v;
                if (s is FrameworkElement fe && fe.Resources.TryFind(key, out v)) return v;
            }
            if (ctx.Root is FrameworkElement r && r.Resources.TryFind(key, out var rv)) return rv;
            if (Application.Current != null && Application.Current.Resources.TryFind(key, out var av)) return av;
            return PhoneTheme.Resources.TryFind(key, out var tv) ? tv : DependencyProperty.UnsetValue;
        }

        static (string, List<string>, Dictionary<string, string>) ParseMarkup(string text)
        {
            text = text.Trim();
            text = text.Substring(1, text.Length - 2).Trim();
            int sp = 0;
            while (sp < text.Length && !char.IsWhiteSpace(text[sp])) sp++;
            string name = text.Substring(0, sp);
            var positional = new List<string>();
            var named = new Dictionary<string, string>();
            int depth = 0, start = sp;
            for (int i = sp; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    string part = text.Substring(start, i - start).Trim();
                    start = i + 1;
                    if (part.Length == 0) continue;
                    int eq = IndexOfTopLevel(part, '=');
                    if (eq > 0) named[part.Substring(0, eq).Trim()] = Unquote(part.Substring(eq + 1).Trim());
                    else positional.Add(Unquote(part));
                }
                else if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
            return (name, positional, named);
        }

        static int IndexOfTopLevel(string s, char c)
        {
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}') depth--;
                else if (s[i] == c && depth == 0) return i;
            }
            return -1;
        }

        static string Unquote(string s) => s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2) : s;
    }
}
