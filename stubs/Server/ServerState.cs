// Stand-in for the organisation server: its data (loaded from seed.json) and its state in memory.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BraroZo.Server
{
    public class Prop { public string propname { get; set; } public string propvalue { get; set; } }
    public class CardBar { public string barcode { get; set; } public decimal quantity { get; set; } }
    public class Store { public string store_id { get; set; } public string title { get; set; } public decimal price_factor { get; set; } = 1; }
    public class TaskPart { public int part_id { get; set; } public string title { get; set; } public string comment { get; set; } }
    public class BarDef { public string prefix { get; set; } public int artlen { get; set; } }
    public class Mark { public string mark { get; set; } public bool valid { get; set; } public string error { get; set; } }
    public class Qty { public string article { get; set; } public decimal quantity { get; set; } }
    public class Price { public string article { get; set; } public decimal? price { get; set; } public decimal? old_price { get; set; } public int pricecard_type { get; set; } }

    public class User
    {
        public string login { get; set; }
        public string password { get; set; }
        public string staff_id { get; set; }
        public string post_id { get; set; }
        public string[] roles { get; set; }
        public bool IsAdmin => roles != null && roles.Contains("1");
    }

    public class TaskType
    {
        public int tasktype_id { get; set; }
        public string title { get; set; }
        public bool with_goods { get; set; }
        public bool with_price { get; set; }
        public bool with_sum { get; set; }
        public bool with_quantity { get; set; }
        public bool is_strict_list { get; set; }
        public bool is_allow_interrupt { get; set; }
        public int[] part_ids { get; set; }
        public string[] cardprop_names { get; set; } = [];
    }

    public class CardClass
    {
        public int cardclass_id { get; set; }
        public string tree { get; set; }
        public string normtree => string.Join(".", tree.Split('.').Select(l => l.PadLeft(4, '0')));
        public string title { get; set; }
    }

    public class Card
    {
        public string article { get; set; }
        public string title { get; set; }
        public int cardclass_id { get; set; }
        public string mesname { get; set; }
        public int mestype { get; set; }
        public bool is_pricers_for_tenth { get; set; }
        public string mesname_for_tenth { get; set; }
        public int marktype { get; set; }
        public Prop[] cardprops { get; set; } = [];
        public CardBar[] cardbars { get; set; } = [];
    }

    public class SpecLine { public string article { get; set; } public decimal quantity { get; set; } public int spec_id; public int specitem; }

    public class TaskItem
    {
        public int task_id { get; set; }
        public int tasktype_id { get; set; }
        public string store_id { get; set; }
        public string comment { get; set; }
        public string staff_id { get; set; }          // assigned to a user
        public string post_id { get; set; }           // assigned to a position
        public string plan { get; set; }              // "<days from today> HH:mm"
        public int? workduration { get; set; }
        public Prop[] taskprops { get; set; } = [];
        public int status { get; set; }               // 0 not started, 1 in work, 2 done
        public string taken_by { get; set; }          // staff_id of the worker while status 1
        public List<SpecLine> spec { get; set; } = [];
        public int spec_generated { get; set; }
        public DateTime? TimePlan, TimeStart;
        public bool LogPosted;
    }

    public class Label
    {
        public int pricecard_type { get; set; }
        public int pricecard_design { get; set; }
        public string file { get; set; }
        public string[] template { get; set; }
    }

    public class Generated
    {
        public int count { get; set; }
        public int first_article { get; set; }
        public string ean_prefix { get; set; }
        public CardClass[] stems { get; set; }
        public decimal price_min { get; set; }
        public decimal price_step { get; set; }
        public int price_steps { get; set; }
        public int old_price_every { get; set; }
        public int stock_mod { get; set; }
    }

    public class Seed
    {
        public Dictionary<string, string> org { get; set; }
        public List<User> users { get; set; }
        public List<Store> stores { get; set; }
        public List<TaskPart> taskparts { get; set; }
        public List<TaskType> tasktypes { get; set; }
        public List<BarDef> bardef { get; set; }
        public List<CardClass> classifier { get; set; }
        public List<Card> cards { get; set; }
        public Generated generated_cards { get; set; }
        public Dictionary<string, List<Price>> prices { get; set; }
        public Dictionary<string, List<Qty>> goods { get; set; }
        public List<TaskItem> tasks { get; set; }
        public List<Label> labels { get; set; }
        public List<string> apk { get; set; }
        public List<Mark> marks { get; set; }
    }

    public class Tsd
    {
        public string tsd_id { get; set; }
        public string device_name { get; set; }
        public string device_id { get; set; }
        public bool is_active { get; set; }
    }

    /// <summary>What the app sent: one record per request, Line is the console line.</summary>
    public record Posted(DateTime Time, string Kind, int TaskId, string Login, string Line, string Body, byte[] Bytes);

    public class ServerState
    {
        class Token { public User User; public DateTime Expires; public string Pair; }

        public Seed Seed { get; }
        public int AccessTokenSeconds { get; }
        public const int RefreshTokenSeconds = 86400;
        internal string OutDir { get; }
        internal readonly Dictionary<string, Tsd> Tsds = [];
        internal readonly Dictionary<string, byte[]> Pdfs = [];
        internal readonly SemaphoreSlim Gate = new(1, 1);
        readonly Dictionary<string, Token> _access = [], _refresh = [];
        readonly List<Posted> _posted = [];
        int _nextTsd = 1001;

        public ServerState(string seedPath, int accessTokenSeconds)
        {
            AccessTokenSeconds = accessTokenSeconds;
            OutDir = Environment.GetEnvironmentVariable("BRAROZO_OUT") is { Length: > 0 } o ? o : "out";
            Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath));
            Expand();
        }

        /// <summary>Builds the generated cards, prices, stock and spec lines and the task times.</summary>
        void Expand()
        {
            var g = Seed.generated_cards;
            var gen = new List<Card>();
            for (int i = 0; g != null && i < g.count; i++)
            {
                var stem = g.stems[i % g.stems.Length];
                var art = (g.first_article + i).ToString();
                var card = new Card { article = art, title = $"{stem.title} №{i / g.stems.Length + 1}", cardclass_id = stem.cardclass_id };
                card.cardbars = [new CardBar { barcode = Ean(g.ean_prefix + art.PadLeft(12 - g.ean_prefix.Length, '0')), quantity = 1 }];
                gen.Add(card);
                decimal basePrice = g.price_min + g.price_step * ((i * 37) % g.price_steps);
                int s = 0;
                foreach (var store in Seed.stores)
                {
                    decimal p = Math.Round(basePrice * store.price_factor, 1);
                    decimal? old = g.old_price_every > 0 && i % g.old_price_every == 0 ? Math.Round(p * 1.2m, 0) - 0.1m : null;
                    List(Seed.prices, store.store_id).Add(new Price { article = art, price = p, old_price = old });
                    List(Seed.goods, store.store_id).Add(new Qty { article = art, quantity = (i * 13 + s++ * 7) % g.stock_mod });
                }
            }
            Seed.cards.AddRange(gen);
            foreach (var list in Seed.prices.Values)
                foreach (var p in list)
                    p.pricecard_type = p.old_price.HasValue ? 2 : 1;
            foreach (var c in Seed.cards)
                c.mesname ??= c.mestype == 1 ? "кг" : "шт";

            int specId = 1;
            foreach (var t in Seed.tasks)
            {
                for (int i = 0; i < t.spec_generated && i < gen.Count; i++)
                    t.spec.Add(new SpecLine { article = gen[i].article, quantity = i % 5 + 1 });
                int n = 1;
                foreach (var l in t.spec)
                {
                    l.spec_id = specId++;
                    l.specitem = n++;
                }
                if (!string.IsNullOrEmpty(t.plan))
                {
                    var parts = t.plan.Split(' ');
                    t.TimePlan = DateTime.Today.AddDays(int.Parse(parts[0])) + TimeSpan.Parse(parts[1]);
                }
                if (t.status == 1)
                    t.TimeStart = DateTime.Now.AddHours(-1);
            }
        }

        static List<T> List<T>(Dictionary<string, List<T>> d, string key) => d.TryGetValue(key, out var l) ? l : d[key] = [];

        /// <summary>EAN-13 / EAN-8: appends the check digit to 12 / 7 digits.</summary>
        internal static string Ean(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
                sum += (digits[i] - '0') * ((digits.Length - i) % 2 == 1 ? 3 : 1);
            return digits + (10 - sum % 10) % 10;
        }

        // --- tokens ---

        internal (string token, string refresh) Issue(User user)
        {
            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            lock (_access)
            {
                _access[access] = new Token { User = user, Expires = DateTime.UtcNow.AddSeconds(AccessTokenSeconds), Pair = refresh };
                _refresh[refresh] = new Token { User = user, Expires = DateTime.UtcNow.AddSeconds(RefreshTokenSeconds), Pair = access };
            }
            return (access, refresh);
        }

        /// <summary>User of an access token; error text when unknown or expired.</summary>
        internal User CheckAccess(string token, out string error)
        {
            lock (_access)
            {
                error = null;
                if (string.IsNullOrEmpty(token))
                    error = "Отсутствует токен доступа";
                else if (!_access.TryGetValue(token, out var t))
                    error = "Неверный токен доступа";
                else if (t.Expires < DateTime.UtcNow)
                    error = "Access token was expired";
                else
                    return t.User;
                return null;
            }
        }

        /// <summary>New pair for a refresh token; the old pair is dropped.</summary>
        internal (string token, string refresh)? Refresh(string refresh, out string error)
        {
            User user;
            lock (_access)
            {
                error = null;
                if (string.IsNullOrEmpty(refresh) || !_refresh.TryGetValue(refresh, out var t))
                {
                    error = "Неверный токен обновления";
                    return null;
                }
                _refresh.Remove(refresh);
                _access.Remove(t.Pair);
                if (t.Expires < DateTime.UtcNow)
                {
                    error = "Refresh token was expired";
                    return null;
                }
                user = t.User;
            }
            return Issue(user);
        }

        internal void Revoke(string access)
        {
            lock (_access)
            {
                if (access != null && _access.Remove(access, out var t))
                    _refresh.Remove(t.Pair);
            }
        }

        // --- what the app posted ---

        internal void Add(string kind, int taskId, string login, string line, string body = null, byte[] bytes = null)
        {
            lock (_posted)
                _posted.Add(new Posted(DateTime.Now, kind, taskId, login, line, body, bytes));
            Console.WriteLine($"[{kind}] {line}");
        }

        public Posted[] Posts
        {
            get { lock (_posted) return _posted.ToArray(); }
        }

        public int TaskStatus(int taskId) => FindTask(taskId)?.status ?? -1;

        // --- look-ups ---

        internal TaskItem FindTask(int id) => Seed.tasks.FirstOrDefault(t => t.task_id == id);

        internal Card FindCard(string code)
        {
            if (string.IsNullOrEmpty(code))
                return null;
            var c = Seed.cards.FirstOrDefault(x => x.article == code)
                ?? Seed.cards.FirstOrDefault(x => x.cardbars.Any(b => b.barcode == code));
            if (c != null)
                return c;
            // GTIN-14 or a marking code "01" + GTIN-14 + ...
            if (code.Length >= 16 && code.StartsWith("01") && code.Substring(2, 14).All(char.IsDigit))
                return FindCard(code.Substring(2, 14));
            if (code.Length == 14 && code[0] == '0' && code.All(char.IsDigit))
                return FindCard(code.Substring(1));
            // weight barcode: prefix + article + weight + check digit
            foreach (var d in Seed.bardef)
                if (code.Length == 13 && code.StartsWith(d.prefix))
                    return Seed.cards.FirstOrDefault(x => x.article == code.Substring(d.prefix.Length, d.artlen));
            return null;
        }

        internal CardClass ClassOf(Card c) => Seed.classifier.FirstOrDefault(x => x.cardclass_id == c.cardclass_id);

        /// <summary>True when the card's class is one of the trees or below one ("#" = all).</summary>
        internal bool InTrees(Card c, string[] trees)
        {
            if (trees == null || trees.Length == 0)
                return true;
            var tree = ClassOf(c)?.tree;
            return tree != null && trees.Any(t => t == "#" || t == tree || tree.StartsWith(t + "."));
        }

        internal Price PriceOf(string storeId, string article) =>
            storeId != null && Seed.prices.TryGetValue(storeId, out var l) ? l.FirstOrDefault(p => p.article == article) : null;

        internal decimal StockOf(string storeId, string article) =>
            storeId != null && Seed.goods.TryGetValue(storeId, out var l) ? l.FirstOrDefault(p => p.article == article)?.quantity ?? 0 : 0;

        internal Tsd Register(JsonNode body)
        {
            var deviceId = (string)body?["device_id"];
            var tsd = Tsds.Values.FirstOrDefault(t => t.is_active && deviceId != null && t.device_id == deviceId);
            if (tsd == null)
            {
                tsd = new Tsd { tsd_id = (_nextTsd++).ToString(), device_name = (string)body?["device_name"], device_id = deviceId, is_active = true };
                Tsds[tsd.tsd_id] = tsd;
            }
            return tsd;
        }
    }
}
