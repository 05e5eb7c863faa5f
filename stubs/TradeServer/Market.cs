// Stand-in for the trading and quote servers: the in-memory state (accounts, products with moving
// prices and their bars, orders, news) and the answer of each HTTP call the client makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace TradeServer
{
    internal class Product
    {
        public int ID;
        public string Code, Name;
        public decimal Price, Fixedly, Contract;
        public decimal ProfitSize = 1, LossSize = 1, EntrustSize = 2;
        public decimal OpenFee = 0.05m, CloseFee = 0.05m, Occupys = 10, InterestFee = 0.02m; // percent
        public Dictionary<string, List<Bar>> Bars = new Dictionary<string, List<Bar>>();
        public decimal Buy { get { return Price + Fixedly; } }
    }

    internal class Bar
    {
        public DateTime Time;
        public decimal Open, High, Low, Close, LastClose;
        public string Text()
        {
            return string.Join(",", Time.ToString("yyyyMMddHHmmss"), Market.N(Open), Market.N(High), Market.N(Low), Market.N(Close), Market.N(LastClose));
        }
    }

    internal class Account
    {
        public int ID;
        public string Number, Name, Pwd, Token = "";
        public bool Online;
        public DateTime Created = DateTime.Now, LastLogin = DateTime.Now;
        public decimal Balance;
        public List<JObject> Cash = new List<JObject>();
        public HashSet<int> Read = new HashSet<int>();
    }

    internal class Order
    {
        public int ID;
        public string Num;
        public Account Acc;
        public Product P;
        public bool Buy, IsProfit, IsLoss, Closed, Limit;
        public decimal Count, OpenPrice, ClosePrice, ProfitPrice, LossPrice;
        public DateTime OpenTime = DateTime.Now, CloseTime;
    }

    internal class Market
    {
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static readonly string[] Intervals = { "M1", "M5", "M15", "M30", "H1", "H4", "D1", "W1" };
        static readonly int[] Minutes = { 1, 5, 15, 30, 60, 240, 1440, 10080 };

        public readonly object Gate = new object();
        public readonly List<Product> Products = new List<Product>();
        readonly List<Account> accounts = new List<Account>();
        readonly List<Order> orders = new List<Order>();   // market orders, open and closed
        readonly List<Order> entrusts = new List<Order>(); // pending orders
        readonly JArray news;
        readonly Random rnd = new Random();
        readonly int httpPort;
        int nextOrder = 1000;

        public Market(int httpPort)
        {
            this.httpPort = httpPort;
            AddProduct(1, "XAUUSD", "现货黄金", 2350m, 0.5m, 10);
            AddProduct(2, "XAGUSD", "现货白银", 3650m, 2m, 15);
            AddProduct(3, "CU", "现货铜", 68500m, 10m, 5);
            AddProduct(4, "PT", "现货铂金", 980m, 0.8m, 10);
            Account demo = new Account { ID = 1, Number = "demo", Name = "模拟用户", Pwd = Md5(Md5("123456")) };
            Deposit(demo, 100000);
            accounts.Add(demo);
            using (Stream s = typeof(Market).Assembly.GetManifestResourceStream("TradeServer.news.json"))
            using (StreamReader r = new StreamReader(s, Encoding.UTF8))
            {
                news = JArray.Parse(r.ReadToEnd());
            }
        }

        public static string N(decimal v) { return v.ToString("0.00", Inv); }

        static string T(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss"); }

        static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        double Gauss()
        {
            return Math.Sqrt(-2 * Math.Log(1 - rnd.NextDouble())) * Math.Cos(2 * Math.PI * rnd.NextDouble());
        }

        static DateTime PeriodStart(DateTime t, int minutes)
        {
            if (minutes == 10080) return t.Date.AddDays(-(((int)t.DayOfWeek + 6) % 7));
            if (minutes == 1440) return t.Date;
            return t.Date.AddMinutes(Math.Floor(t.TimeOfDay.TotalMinutes / minutes) * minutes);
        }

        void AddProduct(int id, string code, string name, decimal price, decimal fixedly, decimal contract)
        {
            Product p = new Product { ID = id, Code = code, Name = name, Price = price, Fixedly = fixedly, Contract = contract };
            DateTime now = DateTime.Now;
            for (int k = 0; k < Intervals.Length; k++)
            {
                // History by a random walk run backwards from the start price; the last bar is the current one.
                int count = 200, m = Minutes[k];
                double sigma = Math.Min(0.0008 * Math.Sqrt(m), 0.03);
                decimal[] close = new decimal[count + 1];
                close[count] = price;
                for (int i = count - 1; i >= 0; i--) close[i] = Math.Round(close[i + 1] / (decimal)(1 + Gauss() * sigma), 2);
                DateTime start = PeriodStart(now, m);
                List<Bar> bars = new List<Bar>();
                for (int i = 1; i <= count; i++)
                {
                    decimal o = close[i - 1], c = close[i];
                    bool last = i == count;
                    bars.Add(new Bar
                    {
                        Time = m == 10080 ? start.AddDays(-7 * (count - i)) : start.AddMinutes(-(double)m * (count - i)),
                        Open = o, Close = c, LastClose = o,
                        High = last ? Math.Max(o, c) : Math.Round(Math.Max(o, c) * (decimal)(1 + Math.Abs(Gauss()) * sigma / 3), 2),
                        Low = last ? Math.Min(o, c) : Math.Round(Math.Min(o, c) * (decimal)(1 - Math.Abs(Gauss()) * sigma / 3), 2)
                    });
                }
                p.Bars[Intervals[k]] = bars;
            }
            Products.Add(p);
        }

        /// <summary>Moves every price one step and updates the current bar of every interval.</summary>
        void Tick()
        {
            DateTime now = DateTime.Now;
            foreach (Product p in Products)
            {
                p.Price = Math.Max(0.01m, Math.Round(p.Price * (decimal)(1 + Gauss() * 0.0003), 2));
                for (int k = 0; k < Intervals.Length; k++)
                {
                    List<Bar> bars = p.Bars[Intervals[k]];
                    Bar b = bars[bars.Count - 1];
                    DateTime start = PeriodStart(now, Minutes[k]);
                    if (b.Time == start)
                    {
                        b.Close = p.Price;
                        b.High = Math.Max(b.High, p.Price);
                        b.Low = Math.Min(b.Low, p.Price);
                    }
                    else
                    {
                        bars.Add(new Bar { Time = start, Open = p.Price, High = p.Price, Low = p.Price, Close = p.Price, LastClose = b.Close });
                        if (bars.Count > 1000) bars.RemoveAt(0);
                    }
                }
            }
        }

        #region helpers
        static JToken Arg(JObject a, string name)
        {
            JToken t = a.GetValue(name, StringComparison.OrdinalIgnoreCase);
            return t == null || t.Type == JTokenType.Null ? null : t;
        }

        static string S(JObject a, string name)
        {
            JToken t = Arg(a, name);
            return t == null ? "" : Convert.ToString(((JValue)t).Value, Inv);
        }

        static int I(JObject a, string name)
        {
            int v;
            return int.TryParse(S(a, name), NumberStyles.Integer, Inv, out v) ? v : 0;
        }

        static decimal D(JObject a, string name)
        {
            decimal v;
            return decimal.TryParse(S(a, name), NumberStyles.Float, Inv, out v) ? v : 0;
        }

        static DateTime? Date(string s)
        {
            DateTime t;
            if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out t) || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out t)) return t;
            return null;
        }

        static object Ok(object content = null, string message = "") { return new { Success = "true", Message = message, Content = content }; }

        static object Fail(string message) { return new { Success = "false", Message = message, Content = (object)null }; }

        static object Page(IEnumerable<object> rows, JObject a)
        {
            List<object> all = rows.ToList();
            int size = Math.Max(1, I(a, "PageSize")), index = Math.Max(1, I(a, "PageIndex"));
            return new { Result = all.Skip((index - 1) * size).Take(size), TotalCount = all.Count };
        }

        Account User(int id) { return accounts.FirstOrDefault(u => u.ID == id); }

        Product ProductById(string id) { return Products.FirstOrDefault(p => p.ID.ToString(Inv) == id); }

        Order Open(string id) { return orders.FirstOrDefault(o => !o.Closed && o.ID.ToString(Inv) == id); }

        void Deposit(Account u, decimal money)
        {
            u.Cash.Add(CashRow(u, money, "入金"));
            u.Balance += money;
        }

        JObject CashRow(Account u, decimal money, string type)
        {
            return new JObject { ["MoneyNum"] = (u.Cash.Count + 1).ToString(Inv), ["Name"] = u.Name, ["Account"] = u.Number, ["TypeName"] = type,
                ["CreateMoney"] = N(money), ["NowMoney"] = N(u.Balance + money), ["UpdateTime"] = T(DateTime.Now) };
        }

        // The price an open order would close at now: the sell price for a buy, the buy price for a sell.
        static decimal Now(Order o) { return o.Closed ? o.ClosePrice : (o.Buy ? o.P.Price : o.P.Buy); }
        static decimal Value(Order o) { return o.OpenPrice * o.Count * o.P.Contract; }
        static decimal Points(Order o) { return (Now(o) - o.OpenPrice) * (o.Buy ? 1 : -1); }
        static decimal PL(Order o) { return Math.Round(Points(o) * o.Count * o.P.Contract, 2); }
        static decimal Margin(Order o) { return Math.Round(Value(o) * o.P.Occupys / 100, 2); }
        static decimal Fee(Order o)
        {
            decimal fee = Value(o) * o.P.OpenFee / 100;
            if (o.Closed) fee += o.ClosePrice * o.Count * o.P.Contract * o.P.CloseFee / 100;
            return Math.Round(fee, 2);
        }
        static decimal Interest(Order o)
        {
            int days = ((o.Closed ? o.CloseTime : DateTime.Now) - o.OpenTime).Days;
            return Math.Round(Value(o) * o.P.InterestFee / 100 * days, 2);
        }
        static decimal Net(Order o) { return PL(o) - Fee(o) - Interest(o); }

        IEnumerable<Order> OpenOf(Account u) { return orders.Where(o => o.Acc == u && !o.Closed); }

        decimal Equity(Account u) { return u.Balance + OpenOf(u).Sum(Net); }
        decimal Used(Account u) { return OpenOf(u).Sum(Margin); }
        decimal Risk(Account u) { decimal m = Used(u); return m > 0 ? Math.Round(Equity(u) * 100 / m, 2) : 0; }

        Order NewOrder(Account u, Product p, bool buy, decimal count)
        {
            int id = nextOrder++;
            return new Order { ID = id, Num = DateTime.Now.ToString("yyyyMMdd") + id.ToString("D6"), Acc = u, P = p, Buy = buy, Count = count, OpenPrice = buy ? p.Buy : p.Price };
        }

        object AddOrder(Order o)
        {
            if (o.Count <= 0) return Fail("下单数量错误！");
            if (Equity(o.Acc) - Used(o.Acc) < Margin(o) + Fee(o)) return Fail("可用资金不足！");
            orders.Add(o);
            return Ok(OrderRow(o), "订单创建成功！");
        }

        string Close(Order o)
        {
            if (o == null) return "订单不存在或已平仓！";
            o.ClosePrice = Now(o);
            o.CloseTime = DateTime.Now;
            o.Closed = true;
            decimal net = Net(o);
            o.Acc.Cash.Add(CashRow(o.Acc, net, "平仓盈亏"));
            o.Acc.Balance += net;
            return null;
        }

        static JObject OrderRow(Order o)
        {
            return new JObject
            {
                ["ID"] = o.ID.ToString(Inv), ["OrderNum"] = o.Num, ["OpenType"] = "市价单",
                ["ProductID"] = o.P.ID.ToString(Inv), ["ProductName"] = o.P.Name, ["DealName"] = o.Buy ? "买" : "卖",
                ["OrderCount"] = o.Count.ToString("0.##", Inv), ["OpenPrice"] = N(o.OpenPrice), ["OpenTime"] = T(o.OpenTime),
                ["NowPrice"] = N(Now(o)), ["ClosePrice"] = o.Closed ? N(o.ClosePrice) : "", ["CloseTime"] = o.Closed ? T(o.CloseTime) : "",
                ["IsProfit"] = o.IsProfit ? "1" : "0", ["IsLoss"] = o.IsLoss ? "1" : "0",
                ["ProfitPrice"] = N(o.ProfitPrice), ["LossPrice"] = N(o.LossPrice),
                ["ProfitAndLoss"] = N(PL(o)), ["NetProfit"] = N(Net(o)), ["Interest"] = N(Interest(o)),
                ["ProcessFee"] = N(Fee(o)), ["OccupyFunds"] = N(Margin(o)), ["Points"] = N(Points(o))
            };
        }

        static JObject EntrustRow(Order o)
        {
            return new JObject
            {
                ["ID"] = o.ID.ToString(Inv), ["OrderNum"] = o.Num, ["CreateTime"] = T(o.OpenTime),
                ["ProductID"] = o.P.ID.ToString(Inv), ["ProductName"] = o.P.Name, ["DeputePrice"] = N(o.OpenPrice),
                ["DealName"] = o.Buy ? "买" : "卖", ["OrderCount"] = o.Count.ToString("0.##", Inv),
                ["DeputeName"] = o.Limit ? "限价交易" : "止损交易",
                ["IsProfit"] = o.IsProfit ? "1" : "0", ["IsLoss"] = o.IsLoss ? "1" : "0",
                ["ProfitPrice"] = N(o.ProfitPrice), ["LossPrice"] = N(o.LossPrice)
            };
        }
        #endregion

        /// <summary>Answers POST /{module}/{func}; the reply object is serialized by the caller.</summary>
        public object Call(string module, string func, JObject a)
        {
            lock (Gate)
            {
                switch ((module + "/" + func).ToLowerInvariant())
                {
                    case "user/query1000": return Register(a);
                    case "user/query1001": return Login(a);
                    case "user/query1002": return Logout(a);
                    case "user/query1003": return ChangePwd(a);
                    case "user/query1911": return AccountState(a);
                    case "product/query4906": return Ok(Products.Select(ProductRow));
                    case "product/query4902": return ProductDetail(a);
                    case "order/query5712": return OpenOrder(a);
                    case "order/query5709": return OrderList(a, false);
                    case "order/query5809": return OrderList(a, true);
                    case "order/query5705": return CloseOne(a);
                    case "order/query5708": return CloseMany(a);
                    case "order/query5713": return Repeat(a);
                    case "order/query5714": return ChangeStops(a);
                    case "order/query5902": return NewEntrust(a);
                    case "order/query5904": return CancelEntrust(a);
                    case "order/query5909": return EntrustList(a);
                    case "order/query5910": return ChangeEntrust(a);
                    case "report/query6551": return Summary(a);
                    case "report/query6552": return OrderReport(a);
                    case "report/query6553": return CashReport(a);
                    case "system/query9606": return NewsList(a);
                    case "system/query9607": return NewsItem(a);
                    default: return Fail("未知接口：" + module + "/" + func);
                }
            }
        }

        object Register(JObject a)
        {
            if (S(a, "Pwd") == "") return Fail("密码不能为空！");
            int id = accounts.Max(u => u.ID) + 1;
            Account u = new Account { ID = id, Number = (8000000 + id).ToString(Inv), Name = S(a, "Name"), Pwd = S(a, "Pwd").ToLowerInvariant() };
            Deposit(u, 100000);
            accounts.Add(u);
            return Ok(new { Account = u.Number }, "注册成功！");
        }

        object Login(JObject a)
        {
            Account u = accounts.FirstOrDefault(x => x.Number == S(a, "Account"));
            if (u == null || u.Pwd != S(a, "Pwd").ToLowerInvariant()) return Fail("账号或密码错误！");
            u.Online = true;
            u.LastLogin = DateTime.Now;
            u.Token = Guid.NewGuid().ToString("N");
            string site = "http://127.0.0.1:" + httpPort.ToString(Inv) + "/";
            return Ok(new
            {
                ID = u.ID, Account = u.Number, Name = u.Name, Token = u.Token, IsAllowTrade = "1", Version = "1.0.0",
                TableName = string.Join(",", Products.Select(p => p.Code)),
                SystemPar = new
                {
                    Market_Open = "1", Finance_Open = "1", News_Open = "1", QQ_Open = "1", Account_Telephone_Open = "1",
                    Account_Home_Open = "1", Report_Open = "1", QQ_Type = "0", QQ_Number = "100000001",
                    Account_Telephone = "400-000-0000", URL = site, InorOutGoldUrl = site + "cash.html",
                    Institutions_Abbreviation = "模拟交易", Finance_Url = site + "video.html"
                }
            }, "登录成功！");
        }

        object Logout(JObject a)
        {
            Account u = User(I(a, "UserID") > 0 ? I(a, "UserID") : I(a, "ID"));
            if (u != null) u.Online = false;
            return Ok();
        }

        object ChangePwd(JObject a)
        {
            Account u = User(I(a, "ID"));
            if (u == null) return Fail("用户不存在！");
            if (u.Pwd != S(a, "OldPwd").ToLowerInvariant()) return Fail("原密码不正确！");
            if (S(a, "NewPwd") != S(a, "ConfirmPwd")) return Fail("密码不一致！");
            u.Pwd = S(a, "NewPwd").ToLowerInvariant();
            return Ok(null, "修改成功！");
        }

        object AccountState(JObject a)
        {
            Account u = User(I(a, "ID"));
            if (u == null) return Fail("用户不存在！");
            decimal equity = Equity(u), used = Used(u);
            return Ok(new
            {
                Status = u.Online ? "2" : "1",
                AccountMoney = N(u.Balance), AccountNet = N(equity), AvailableMoney = N(equity - used), MarginMoney = N(used),
                ProLoss = N(OpenOf(u).Sum(PL)), ProfitAndLossNet = N(OpenOf(u).Sum(Net)),
                AllowBulkWare = "1", AllowFlashTrade = "1", AllowReverseTrade = "1", AllowTwowayTrade = "1",
                IsValidTime = "1", IsAllowTrade = "1",
                Billing = OpenOf(u).Count().ToString(Inv), DeleCount = entrusts.Count(o => o.Acc == u).ToString(Inv), EntrustDeadLine = "3",
                LossWarnRate = Risk(u).ToString("0.##", Inv), BalanceWarnRate = "100", LiquidationRate = "50",
                MaxVolume = "100", MinVolume = "1", Scale = "2", SystemTime = T(DateTime.Now)
            });
        }

        static object ProductRow(Product p)
        {
            return new
            {
                ID = p.ID.ToString(Inv), Scale = "2", ProductName = p.Name, TableName = p.Code, Contract = p.Contract.ToString(Inv),
                BaseNum = "1", Fixedly = p.Fixedly.ToString(Inv), IsAllowOpenTrade = "1", IsAllowCloseTrade = "1",
                ProfitSize = p.ProfitSize.ToString(Inv), LossSize = p.LossSize.ToString(Inv), EntrustSize = p.EntrustSize.ToString(Inv)
            };
        }

        object ProductDetail(JObject a)
        {
            Product p = ProductById(S(a, "productid"));
            if (p == null) return Fail("产品不存在！");
            return Ok(new
            {
                ProductName = p.Name, ProductCode = p.Code, Contract = p.Contract.ToString(Inv), EntrustSize = p.EntrustSize.ToString(Inv),
                Fixedly = p.Fixedly.ToString(Inv), LossSize = p.LossSize.ToString(Inv), ProfitSize = p.ProfitSize.ToString(Inv),
                InterestType = "2", InterestSellFee = p.InterestFee.ToString(Inv), InterestBuyFee = p.InterestFee.ToString(Inv),
                Occupys = p.Occupys.ToString(Inv), ProcessOpenFee = p.OpenFee.ToString(Inv), ProcessCloseFee = p.CloseFee.ToString(Inv),
                IsAllowOpenTrade = "1"
            });
        }

        object OpenOrder(JObject a)
        {
            Account u = User(I(a, "ID"));
            Product p = ProductById(S(a, "ProductsId"));
            if (u == null || p == null) return Fail("用户或产品不存在！");
            Order o = NewOrder(u, p, I(a, "isBuyerClick") == 1, D(a, "count"));
            o.IsProfit = I(a, "stopProfit") == 1;
            o.IsLoss = I(a, "stopLoss") == 1;
            o.ProfitPrice = o.IsProfit ? D(a, "relStopProfitPrice") : 0;
            o.LossPrice = o.IsLoss ? D(a, "relStopLossPrice") : 0;
            return AddOrder(o);
        }

        object OrderList(JObject a, bool closed)
        {
            Account u = User(I(a, "UID"));
            if (u == null) return Fail("用户不存在！");
            IEnumerable<Order> list = orders.Where(o => o.Acc == u && o.Closed == closed);
            list = closed ? list.OrderByDescending(o => o.CloseTime) : list.OrderByDescending(o => o.OpenTime);
            return Ok(Page(list.Select(OrderRow), a));
        }

        object CloseOne(JObject a)
        {
            Order o = Open(S(a, "ticketNumber"));
            string error = Close(o);
            return error != null ? Fail(error) : Ok(OrderRow(o), "平仓成功！");
        }

        object CloseMany(JObject a)
        {
            int count = 0;
            foreach (string item in S(a, "orders").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Close(Open(item.Split('|')[0])) == null) count++;
            }
            return Ok(new { Count = count });
        }

        object Repeat(JObject a)
        {
            Order src = Open(S(a, "ID"));
            if (src == null) return Fail("订单不存在或已平仓！");
            return AddOrder(NewOrder(src.Acc, src.P, I(a, "OrderType") == 2 ? !src.Buy : src.Buy, src.Count));
        }

        object ChangeStops(JObject a)
        {
            Order o = Open(S(a, "oid"));
            if (o == null) return Fail("订单不存在或已平仓！");
            bool profit = I(a, "profit") == 1, loss = I(a, "loss") == 1;
            if ((profit && D(a, "profittrigger") <= 0) || (loss && D(a, "losstrigger") <= 0)) return Fail("止损/止盈价格错误！");
            o.IsProfit = profit;
            o.IsLoss = loss;
            o.ProfitPrice = profit ? D(a, "profittrigger") : 0;
            o.LossPrice = loss ? D(a, "losstrigger") : 0;
            return Ok(OrderRow(o), "修改成功！");
        }

        object NewEntrust(JObject a)
        {
            Account u = User(I(a, "f3"));
            Product p = ProductById(S(a, "f4"));
            if (u == null || p == null) return Fail("用户或产品不存在！");
            if (D(a, "f6") <= 0 || D(a, "f16") <= 0) return Fail("委托数量或价格错误！");
            Order o = NewOrder(u, p, I(a, "f5") == 1, D(a, "f6"));
            o.OpenPrice = D(a, "f16");
            o.Limit = I(a, "t") == 1;
            o.IsProfit = I(a, "f9") == 1;
            o.IsLoss = I(a, "f10") == 1;
            o.ProfitPrice = o.IsProfit ? D(a, "f7") : 0;
            o.LossPrice = o.IsLoss ? D(a, "f8") : 0;
            entrusts.Add(o);
            return Ok(EntrustRow(o), "订单创建成功！");
        }

        object CancelEntrust(JObject a)
        {
            Order o = entrusts.FirstOrDefault(x => x.ID.ToString(Inv) == S(a, "DelID"));
            if (o == null) return Fail("委托单不存在！");
            entrusts.Remove(o);
            return Ok(null, "订单删除成功！");
        }

        object EntrustList(JObject a)
        {
            Account u = User(I(a, "UID"));
            if (u == null) return Fail("用户不存在！");
            return Ok(Page(entrusts.Where(o => o.Acc == u).OrderByDescending(o => o.OpenTime).Select(EntrustRow), a));
        }

        object ChangeEntrust(JObject a)
        {
            Order o = entrusts.FirstOrDefault(x => x.ID.ToString(Inv) == S(a, "EntrustID"));
            if (o == null) return Fail("委托单不存在！");
            bool profit = I(a, "StopProfitFlag") == 1, loss = I(a, "StopLossFlag") == 1;
            if ((profit && D(a, "StopProfit") <= 0) || (loss && D(a, "StopLoss") <= 0)) return Fail("止损/止盈价格错误！");
            if (D(a, "EntrustPrice") > 0) o.OpenPrice = D(a, "EntrustPrice");
            o.IsProfit = profit;
            o.IsLoss = loss;
            o.ProfitPrice = profit ? D(a, "StopProfit") : 0;
            o.LossPrice = loss ? D(a, "StopLoss") : 0;
            return Ok(EntrustRow(o), "修改成功！");
        }

        object Summary(JObject a)
        {
            Account u = User(I(a, "MemberID"));
            if (u == null) return Fail("用户不存在！");
            List<Order> open = OpenOf(u).ToList(), closed = orders.Where(o => o.Acc == u && o.Closed).ToList();
            decimal equity = Equity(u), used = Used(u);
            return Ok(new
            {
                Account = u.Number, Name = u.Name, AccountMoney = N(u.Balance), OpenTime = T(u.Created), LastLoginTime = T(u.LastLogin),
                IntoMoney = N(u.Cash.Where(c => (string)c["TypeName"] == "入金").Sum(c => decimal.Parse((string)c["CreateMoney"], Inv))),
                OutMoney = N(0), ProfitAndLossMoney = N(closed.Sum(PL)), DepositMoney = N(closed.Sum(Fee)),
                InterestMoney = N(closed.Sum(Interest)), BonusMoney = N(0), NetAccount = N(equity),
                ProfitAndLoss = N(open.Sum(PL)), ProcessFee = N(open.Sum(Fee)), Interest = N(open.Sum(Interest)),
                NetProfit = N(open.Sum(Net)), OccupyFunds = N(used), AvailablePrice = N(equity - used), LossWarnRate = Risk(u).ToString("0.##", Inv)
            });
        }

        object OrderReport(JObject a)
        {
            Account u = User(I(a, "MemberID"));
            if (u == null) return Fail("用户不存在！");
            bool closed = I(a, "OrderType") == 2;
            DateTime from = Date(S(a, "StartDate")) ?? DateTime.MinValue, to = Date(S(a, "EndDate")) ?? DateTime.MaxValue;
            IEnumerable<Order> list = orders.Where(o => o.Acc == u && o.Closed == closed)
                .Where(o => (closed ? o.CloseTime : o.OpenTime) >= from && (closed ? o.CloseTime : o.OpenTime) <= to)
                .OrderByDescending(o => closed ? o.CloseTime : o.OpenTime);
            return Ok(Page(list.Select(OrderRow), a));
        }

        object CashReport(JObject a)
        {
            Account u = User(I(a, "MemberID"));
            if (u == null) return Fail("用户不存在！");
            DateTime from = Date(S(a, "StartDate")) ?? DateTime.MinValue, to = Date(S(a, "EndDate")) ?? DateTime.MaxValue;
            IEnumerable<JObject> list = u.Cash.Where(c => { DateTime t = DateTime.Parse((string)c["UpdateTime"], Inv); return t >= from && t <= to; });
            return Ok(Page(list.Reverse(), a));
        }

        object NewsList(JObject a)
        {
            Account u = User(I(a, "ManagerID"));
            int col = I(a, "Col") > 0 ? I(a, "Col") : 20;
            return Ok(news.Where(n => (string)n["Type"] == S(a, "Type")).OrderByDescending(n => (string)n["SendTime"]).Take(col)
                .Select(n => new { ID = (int)n["ID"], Title = (string)n["Title"], SendTime = (string)n["SendTime"],
                    Status = u != null && u.Read.Contains((int)n["ID"]) ? "1" : "0" }));
        }

        object NewsItem(JObject a)
        {
            JToken n = news.FirstOrDefault(x => ((int)x["ID"]).ToString(Inv) == S(a, "ID"));
            if (n == null) return Fail("信息不存在！");
            Account u = User(I(a, "ManagerID"));
            if (u != null) u.Read.Add((int)n["ID"]);
            return Ok(new { ID = (int)n["ID"], Type = (string)n["Type"], Title = (string)n["Title"], SendTime = (string)n["SendTime"],
                Text = (string)n["Text"] });
        }

        /// <summary>The HISTORY reply line for one product and interval.</summary>
        public string History(string code, string interval)
        {
            lock (Gate)
            {
                Product p = Products.FirstOrDefault(x => x.Code == code.ToUpperInvariant());
                List<Bar> bars;
                string head = "HISTORY|" + (p == null ? code : p.Code) + "|" + interval;
                if (p == null || !p.Bars.TryGetValue(interval, out bars)) return head;
                return head + "|" + string.Join("|", bars.Select(b => b.Text()));
            }
        }

        /// <summary>Moves the prices and gives the BAR lines of every product and interval.</summary>
        public List<string> Step()
        {
            lock (Gate)
            {
                Tick();
                List<string> lines = new List<string>();
                foreach (Product p in Products)
                {
                    foreach (string i in Intervals)
                    {
                        lines.Add("BAR|" + p.Code + "|" + i + "|" + p.Bars[i][p.Bars[i].Count - 1].Text());
                    }
                }
                return lines;
            }
        }
    }
}
