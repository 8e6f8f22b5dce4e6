// Stand-in for the organisation server: the requests the app makes, answered from the seed and the state.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace BraroZo.Server
{
    static class Api
    {
        static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonSerializerOptions In = new() { PropertyNameCaseInsensitive = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString };
        static readonly string[] Open = ["/api/auth/login", "/api/auth/token", "/api/marks/"];
        static readonly string[] StatusText = ["не начато", "в работе", "завершено"];

        static IResult J(object o, int status = 200) => Results.Json(o, Out, statusCode: status);
        static IResult Err(int status, string text) => J(new { error = text }, status);
        static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}";
        static User Me(HttpContext c) => (User)c.Items["user"];
        static string Q(HttpContext c, string name) => c.Request.Query[name].FirstOrDefault() is { Length: > 0 } v ? v : null;
        static string Iso(DateTime? d) => d?.ToString("yyyy-MM-ddTHH:mm:ss");

        static async Task<string> Body(HttpContext c)
        {
            using var r = new StreamReader(c.Request.Body);
            return await r.ReadToEndAsync();
        }

        static T Parse<T>(string json) where T : class
        {
            try { return string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<T>(json, In); }
            catch (JsonException) { return null; }
        }

        /// <summary>One page of items sorted by key: keys greater than the cursor, at most size.</summary>
        static (List<T> page, int total, string last) Page<T>(HttpContext c, IEnumerable<T> items, Func<T, string> key, string after)
        {
            int size = int.TryParse(Q(c, "size"), out var s) ? Math.Clamp(s, 1, 1000) : 100;
            var all = items.OrderBy(key, StringComparer.Ordinal).ToList();
            var page = all.Where(x => after == null || string.CompareOrdinal(key(x), after) > 0).Take(size).ToList();
            return (page, all.Count, page.Count > 0 ? key(page[^1]) : after);
        }

        static string[] Trees(HttpContext c) => Q(c, "class_tree_list")?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public static void Map(WebApplication app, ServerState st)
        {
            var seed = st.Seed;

            // One request at a time; access token on /api except login, refresh and marks.
            app.Use(async (ctx, next) =>
            {
                await st.Gate.WaitAsync();
                try
                {
                    var path = ctx.Request.Path.Value ?? "";
                    if (path.StartsWith("/api/") && !Open.Any(path.StartsWith))
                    {
                        string token = ctx.Request.Headers["token"];
                        var user = st.CheckAccess(token, out var error);
                        if (user == null)
                        {
                            await Err(401, error).ExecuteAsync(ctx);
                            return;
                        }
                        ctx.Items["user"] = user;
                        ctx.Items["token"] = token;
                    }
                    await next();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[server] {ctx.Request.Method} {ctx.Request.Path}: {ex}");
                    if (!ctx.Response.HasStarted)
                        await Err(500, "Внутренняя ошибка сервера: " + ex.Message).ExecuteAsync(ctx);
                }
                finally
                {
                    st.Gate.Release();
                }
            });

            app.MapGet("/version", () => J(new { version = typeof(Api).Assembly.GetName().Version?.ToString(), title = seed.org["cust_title"] }));

            // --- session ---

            app.MapPost("/api/auth/login", async (HttpContext c) =>
            {
                var d = Parse<Dictionary<string, string>>(await Body(c));
                if (d == null)
                    return Err(400, "Нет данных для входа");
                if (d.GetValueOrDefault("key") != seed.org["key"])
                    return Err(401, "Неверный ключ организации");
                var u = seed.users.FirstOrDefault(x => string.Equals(x.login, d.GetValueOrDefault("login"), StringComparison.OrdinalIgnoreCase));
                if (u == null || u.password != d.GetValueOrDefault("password"))
                    return Err(401, "Неверный логин или пароль");
                var (token, refresh) = st.Issue(u);
                st.Add("login", 0, u.login, $"вход {u.login} (роли {string.Join(",", u.roles)})");
                return J(new { token, refresh_token = refresh, u.staff_id, u.login, cust_title = seed.org["cust_title"], u.roles, u.post_id });
            });

            app.MapGet("/api/auth/token", (HttpContext c) =>
            {
                var pair = st.Refresh(c.Request.Headers["token"], out var error);
                return pair == null ? Err(401, error) : J(new { token = pair.Value.token, refresh_token = pair.Value.refresh });
            });

            app.MapPost("/api/auth/logout", (HttpContext c) =>
            {
                st.Revoke((string)c.Items["token"]);
                st.Add("logout", 0, Me(c).login, $"выход {Me(c).login}");
                return Results.NoContent();
            });

            // --- reference data ---

            app.MapGet("/api/stores", () => J(seed.stores.Select(s => new { s.store_id, s.title })));
            app.MapGet("/api/taskpart", () => J(seed.taskparts));
            app.MapGet("/api/tasktypes", () => J(seed.tasktypes));
            app.MapGet("/api/bardef", () => J(seed.bardef));
            app.MapGet("/api/classifier", () => J(seed.classifier));
            app.MapGet("/api/apk", (HttpContext c) => J(seed.apk.Select(a => new { url = $"{Base(c.Request)}/files/apk/{a}" })));

            IResult LabelList(HttpContext c) =>
                J(seed.labels.Select(l => new { l.pricecard_type, l.pricecard_design, url = $"{Base(c.Request)}/files/labels/{l.file}" }));
            IResult LabelOne(HttpContext c, int type) =>
                seed.labels.FirstOrDefault(l => l.pricecard_type == type) is { } l
                    ? J(new { url = $"{Base(c.Request)}/files/labels/{l.file}" })
                    : Err(404, $"Ценник типа {type} не найден");
            app.MapGet("/api/labels", LabelList);
            app.MapGet("/api/pricecards", LabelList);
            app.MapGet("/api/labels/{type:int}", LabelOne);
            app.MapGet("/api/pricecards/{type:int}", LabelOne);

            // --- cards, prices, stock ---

            JsonObject CardJson(HttpContext c, Card card)
            {
                var o = JsonSerializer.SerializeToNode(card, Out).AsObject();
                o["image_url"] = $"{Base(c.Request)}/files/images/{card.article}.png";
                return o;
            }

            app.MapGet("/api/cards", (HttpContext c) =>
            {
                var trees = Trees(c);
                var (page, total, last) = Page(c, seed.cards.Where(x => st.InTrees(x, trees)), x => x.article, Q(c, "last_article"));
                return J(new { cards = page.Select(x => CardJson(c, x)), total_items = total, last_article = last });
            });

            app.MapGet("/api/cards/{code}", (HttpContext c, string code) =>
                st.FindCard(code) is { } card ? J(CardJson(c, card)) : Results.NoContent());

            app.MapGet("/api/cards/{code}/prices", (HttpContext c, string code) =>
            {
                if (st.FindCard(code) is not { } card)
                    return Err(404, $"Товар {code} не найден");
                var p = st.PriceOf(Q(c, "store_id"), card.article);
                return J(new { price = p?.price, old_price = p?.old_price, pricecard_type = p?.pricecard_type ?? 1 });
            });

            app.MapGet("/api/cards/{code}/goods", (HttpContext c, string code) =>
                st.FindCard(code) is { } card
                    ? J(new { card.article, quantity = st.StockOf(Q(c, "store_id"), card.article) })
                    : Err(404, $"Товар {code} не найден"));

            app.MapGet("/api/prices", (HttpContext c) =>
            {
                var storeId = Q(c, "store_id");
                var task = int.TryParse(Q(c, "task_id"), out var tid) ? st.FindTask(tid) : null;
                if (Q(c, "task_id") != null && task == null)
                    return Err(404, $"Задание {Q(c, "task_id")} не найдено");
                storeId ??= task?.store_id;
                if (storeId == null)
                    return Err(400, "Не указан магазин");
                if (!seed.prices.TryGetValue(storeId, out var prices))
                    return Err(404, $"Магазин {storeId} не найден");
                var trees = Trees(c);
                var items = prices.Where(p => (task == null || task.spec.Count == 0 || task.spec.Any(s => s.article == p.article))
                                              && (trees == null || st.FindCard(p.article) is { } card && st.InTrees(card, trees)));
                var (page, total, last) = Page(c, items, p => p.article, Q(c, "last_article"));
                return J(new { prices = page, total_items = total, last_article = last });
            });

            app.MapGet("/api/goods", (HttpContext c) =>
            {
                var storeId = Q(c, "store_id");
                if (storeId == null)
                    return Err(400, "Не указан магазин");
                if (!seed.goods.TryGetValue(storeId, out var goods))
                    return Err(404, $"Магазин {storeId} не найден");
                var trees = Trees(c);
                var items = goods.Where(g => trees == null || st.FindCard(g.article) is { } card && st.InTrees(card, trees));
                var (page, total, last) = Page(c, items, g => g.article, Q(c, "last_article"));
                return J(new { goods = page, total_items = total, last_article = last });
            });

            app.MapGet("/api/marks/{**mark}", (HttpContext c) =>
            {
                // the raw path keeps an encoded "/" of the mark
                var raw = c.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0];
                var mark = Uri.UnescapeDataString(raw.Substring(raw.IndexOf("/api/marks/") + "/api/marks/".Length));
                var m = seed.marks.FirstOrDefault(x => x.mark == mark);
                return J(new { mark, valid = m?.valid ?? false, error = m == null ? "Код маркировки не найден" : m.error });
            });

            // --- tasks ---

            object TaskJson(TaskItem t) => new
            {
                t.task_id,
                t.tasktype_id,
                tasktype_title = seed.tasktypes.FirstOrDefault(x => x.tasktype_id == t.tasktype_id)?.title,
                t.comment,
                t.store_id,
                staff_id = t.status == 1 ? t.taken_by : t.staff_id,
                t.post_id,
                time_plan = Iso(t.TimePlan),
                time_start = Iso(t.TimeStart),
                t.workduration,
                t.taskprops,
                t.status
            };

            IResult NoTask(int id) => Err(404, $"Задание {id} не найдено");

            app.MapGet("/api/tasks", (HttpContext c) =>
            {
                var storeId = Q(c, "store_id");
                if (storeId == null)
                    return Err(400, "Не указан магазин");
                int typeId = int.TryParse(Q(c, "tasktype_id"), out var tt) ? tt : -1;
                var me = Me(c);
                // open tasks for me, my position or everybody, plus the tasks I have taken
                var tasks = seed.tasks.Where(t => t.store_id == storeId && (typeId < 0 || t.tasktype_id == typeId)
                    && (t.status == 0 && (t.staff_id == null || t.staff_id == me.staff_id) && (t.post_id == null || t.post_id == me.post_id)
                        || t.status == 1 && t.taken_by == me.staff_id));
                return J(new { tasks = tasks.OrderBy(t => t.task_id).Select(TaskJson) });
            });

            app.MapGet("/api/tasks/{id:int}", (int id) => st.FindTask(id) is { } t ? J(TaskJson(t)) : NoTask(id));
            app.MapGet("/api/tasks/{id:int}/state", (int id) => st.FindTask(id) is { } t ? J(new { t.status }) : NoTask(id));

            app.MapGet("/api/tasks/{id:int}/spec", (HttpContext c, int id) =>
            {
                if (st.FindTask(id) is not { } t)
                    return NoTask(id);
                var after = int.TryParse(Q(c, "last_spec_id"), out var a) && a > 0 ? a.ToString("D10") : null;
                var (page, total, last) = Page(c, t.spec, s => s.spec_id.ToString("D10"), after);
                var spec = page.Select(s =>
                {
                    var o = CardJson(c, st.FindCard(s.article));
                    o["quantity"] = s.quantity;
                    o["spec_id"] = s.spec_id;
                    o["specitem"] = s.specitem;
                    return o;
                });
                return J(new { spec, last_spec_id = last == null ? (int?)null : int.Parse(last), total_items = total });
            });

            app.MapPut("/api/tasks/{id:int}/state", async (HttpContext c, int id) =>
            {
                if (st.FindTask(id) is not { } t)
                    return NoTask(id);
                var d = Parse<JsonObject>(await Body(c));
                int status = d?["status"] is JsonValue v && v.TryGetValue<int>(out var s) ? s : -1;
                if (status < 0 || status > 2)
                    return Err(400, "Неверный статус задания");
                var me = Me(c);
                if (t.status == 2)
                    return Err(409, $"Задание {id} уже завершено");
                if (t.status == 1 && t.taken_by != me.staff_id)
                    return Err(409, $"Задание {id} выполняет другой сотрудник");
                int old = t.status;
                if (status == 1 && old == 0)
                {
                    if (t.staff_id != null && t.staff_id != me.staff_id)
                        return Err(403, $"Задание {id} назначено другому сотруднику");
                    if (t.post_id != null && t.post_id != me.post_id)
                        return Err(403, $"Задание {id} назначено другой должности");
                    t.taken_by = me.staff_id;
                    t.TimeStart = DateTime.Now;
                    t.LogPosted = false;
                }
                else if (status == 0)
                {
                    t.taken_by = null;
                    t.TimeStart = null;
                    t.LogPosted = false;
                }
                else if (status == 2)
                {
                    if (old == 0)
                        return Err(409, $"Задание {id} не взято в работу");
                    if (!t.LogPosted)
                        return Err(409, $"Журнал задания {id} не передан");
                }
                t.status = status;
                st.Add("state", id, me.login, $"задание {id}: {StatusText[old]} → {StatusText[status]}, {me.login}, ТСД {Q(c, "tsd_id") ?? "-"}", d?.ToJsonString());
                return Results.NoContent();
            });

            app.MapPost("/api/tasks/{id:int}/log", async (HttpContext c, int id) =>
            {
                if (st.FindTask(id) is not { } t)
                    return NoTask(id);
                var tsd = Q(c, "tsd_id");
                if (tsd == null || !st.Tsds.TryGetValue(tsd, out var reg) || !reg.is_active)
                    return Err(403, "ТСД не зарегистрирован");
                var me = Me(c);
                if (t.status != 1 || t.taken_by != me.staff_id)
                    return Err(409, $"Задание {id} не в работе у {me.login}");
                var body = await Body(c);
                if (Parse<JsonArray>(body) is not { } rows)
                    return Err(400, "Неверный формат журнала");
                decimal sum = rows.Sum(r => r?["quantity"] is JsonValue q && q.TryGetValue<decimal>(out var x) ? x : 0);
                t.LogPosted = true;
                st.Add("log", id, me.login, $"журнал задания {id}: строк {rows.Count}, количество {sum}, ТСД {tsd}, {me.login}, окончание {Q(c, "endtime")}", body);
                return Results.NoContent();
            });

            app.MapPost("/api/tasks/{id:int}/file", async (HttpContext c, int id) =>
            {
                if (st.FindTask(id) is not { } t)
                    return NoTask(id);
                var me = Me(c);
                if (t.status != 1 || t.taken_by != me.staff_id)
                    return Err(409, $"Задание {id} не в работе у {me.login}");
                if (!c.Request.HasFormContentType || (await c.Request.ReadFormAsync()).Files["file"] is not { } file)
                    return Err(400, "Нет файла вложения");
                var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                st.Add("file", id, me.login, $"вложение задания {id}: {file.FileName} ({ms.Length} байт), {me.login}", file.FileName, ms.ToArray());
                return Results.NoContent();
            });

            // --- terminals ---

            app.MapPost("/api/tsd", async (HttpContext c) =>
            {
                var me = Me(c);
                if (!me.IsAdmin)
                    return Err(403, "Регистрацию ТСД выполняет только администратор");
                var body = await Body(c);
                if (Parse<JsonObject>(body) is not { } d)
                    return Err(400, "Нет данных ТСД");
                var tsd = st.Register(d);
                st.Add("tsd", 0, me.login, $"регистрация ТСД {tsd.tsd_id}: {tsd.device_name} ({tsd.device_id}), {me.login}", body);
                return J(new { tsd.tsd_id });
            });

            app.MapDelete("/api/tsd/{id}", async (HttpContext c, string id) =>
            {
                var me = Me(c);
                if (!me.IsAdmin)
                    return Err(403, "Отмену регистрации ТСД выполняет только администратор");
                if (!st.Tsds.TryGetValue(id, out var tsd) || !tsd.is_active)
                    return Err(404, $"ТСД {id} не зарегистрирован");
                tsd.is_active = false;
                st.Add("tsd", 0, me.login, $"отмена регистрации ТСД {id}: {tsd.device_name}, {me.login}", await Body(c));
                return Results.NoContent();
            });

            app.MapGet("/api/tsd/{id}", (string id) =>
                st.Tsds.TryGetValue(id, out var tsd) ? J(tsd) : Err(404, $"ТСД {id} не зарегистрирован"));

            // --- label PDF ---

            app.MapPost("/api/labels/pdf", async (HttpContext c) =>
            {
                var storeId = Q(c, "store_id");
                int design = int.TryParse(Q(c, "design_id"), out var dd) ? dd : 0;
                var labels = Parse<List<LabelIn>>(await Body(c)) ?? [];
                foreach (var l in labels)
                {
                    // missing texts are taken from the card and the store's prices
                    if (st.FindCard(l.article ?? l.barcode) is { } card)
                    {
                        l.article ??= card.article;
                        l.title ??= card.title;
                        l.barcode ??= card.cardbars.FirstOrDefault()?.barcode;
                        var p = st.PriceOf(storeId, card.article);
                        if (l.price is null or 0)
                            l.price = p?.price;
                        l.old_price ??= p?.old_price;
                    }
                }
                var name = $"labels-{st.Pdfs.Count + 1}.pdf";
                var pdf = Files.LabelsPdf(labels, design);
                st.Pdfs[name] = pdf;
                st.Add("pdf", 0, Me(c).login, $"{name}: ценников {labels.Count} ({string.Join(", ", labels.Select(l => l.article))}), магазин {storeId ?? "-"}, дизайн {design}", JsonSerializer.Serialize(labels, Out), pdf);
                return J(new[] { $"{Base(c.Request)}/files/pdf/{name}" });
            });

            // --- files ---

            app.MapGet("/files/labels/{file}", (string file) =>
                seed.labels.FirstOrDefault(l => l.file == file) is { } l
                    ? Results.Text(string.Join("\r\n", l.template) + "\r\n", "text/plain; charset=utf-8")
                    : Err(404, "Файл не найден"));
            app.MapGet("/files/pdf/{file}", (string file) =>
                st.Pdfs.TryGetValue(file, out var pdf) ? Results.Bytes(pdf, "application/pdf") : Err(404, "Файл не найден"));
            app.MapGet("/files/images/{file}", (string file) =>
                file.EndsWith(".png") && st.FindCard(file[..^4]) != null ? Results.Bytes(Files.Png, "image/png") : Err(404, "Файл не найден"));

            app.MapFallback(() => Err(404, "Неизвестный запрос"));
        }
    }
}
