// Stand-in for the sign-in / cloud-save service: a plain in-memory account store answering the
// account requests of NorvitiaAccountsBehavior.SendRequest. Replies use the list form the game's
// ParseJson reads: "[reqType,code,...]" (brackets and quotes dropped, split on ','), no spaces.
// E-mail, password and device id arrive encrypted by the game; they are stored and compared as sent.
// An account is addressed by "Pid" (account id) and "Did2" (the id of this device's link to it).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace StandIn
{
    /// <summary>Read-only copy of one account, for tests.</summary>
    public sealed class AccountInfo
    {
        public int Id { get; init; }
        public string Email { get; init; }
        public string Pwd { get; init; }
        public string Save { get; init; }
        public int SaveNumber { get; init; }
        /// <summary>Did2 of every device linked to the account.</summary>
        public IReadOnlyList<int> Devices { get; init; }
    }

    /// <summary>Accounts, their saves and device links; every member is thread-safe.</summary>
    public sealed class AccountStore
    {
        private sealed class Account
        {
            public int Id;
            public string Email;
            public string Pwd;
            public string Save;
            public int SaveNumber;
        }

        private sealed class DeviceLink
        {
            public int Did2;
            public int AccountId;
            public string DeviceId;
        }

        // Same numbers as NorvitiaCommon.RequestType.
        private const int CheckDeviceId = 1, DeleteAccount = 2, GetSave = 3, GetSavenumber = 4, LoginWithPwd = 5,
            RegisterNewUser = 6, RemoveDevice = 7, ResetProgress = 8, RetrievePwd = 9, SetSave = 10;

        private readonly object gate = new object();
        private readonly Dictionary<int, Account> accounts = new Dictionary<int, Account>();
        private readonly Dictionary<int, DeviceLink> links = new Dictionary<int, DeviceLink>();
        private int nextId = 1;
        private int nextDid2 = 1;

        public int Count { get { lock (gate) { return accounts.Count; } } }

        /// <summary>Told about each mail the real service would send and this one does not (null: nowhere).</summary>
        public System.Action<string> Log;

        public IReadOnlyList<AccountInfo> Snapshot()
        {
            lock (gate)
            {
                return accounts.Values.OrderBy(a => a.Id).Select(a => new AccountInfo
                {
                    Id = a.Id, Email = a.Email, Pwd = a.Pwd, Save = a.Save, SaveNumber = a.SaveNumber,
                    Devices = links.Values.Where(l => l.AccountId == a.Id).Select(l => l.Did2).OrderBy(d => d).ToList()
                }).ToList();
            }
        }

        /// <summary>Answers one posted request; null when ReqType is not a known request.</summary>
        public string Handle(IReadOnlyDictionary<string, string> form)
        {
            int reqType = Int(form, "ReqType", 0);
            string email = Field(form, "Email"), pwd = Field(form, "Pwd"), deviceId = Field(form, "DeviceID");
            int pid = Int(form, "Pid", -1), did2 = Int(form, "Did2", -1);
            lock (gate)
            {
                Account account = Linked(pid, did2);
                switch (reqType)
                {
                    case CheckDeviceId:
                    {
                        DeviceLink link = links.Values.Where(l => deviceId.Length > 0 && l.DeviceId == deviceId)
                            .OrderByDescending(l => l.Did2).FirstOrDefault();
                        if (link == null) return Reply(reqType, 0);
                        return Reply(reqType, 1, link.AccountId, link.Did2, "\"" + accounts[link.AccountId].Email + "\"");
                    }
                    case RegisterNewUser:
                    {
                        if (email.Length == 0 || pwd.Length == 0) return Reply(reqType, -1);
                        if (ByEmail(email) != null) return Reply(reqType, 0);
                        Account created = new Account { Id = nextId++, Email = email, Pwd = pwd };
                        accounts.Add(created.Id, created);
                        Log?.Invoke("account " + created.Id + " registered: password mail not sent (the stand-in sends no mail)");
                        return Reply(reqType, 1, created.Id, Link(created.Id, deviceId));
                    }
                    case LoginWithPwd:
                    {
                        if (email.Length == 0 || pwd.Length == 0) return Reply(reqType, -2);
                        Account found = ByEmail(email);
                        if (found == null) return Reply(reqType, 0);
                        if (found.Pwd != pwd) return Reply(reqType, -1);
                        return Reply(reqType, 1, found.Id, Link(found.Id, deviceId));
                    }
                    case RetrievePwd:
                    {
                        // No mail is sent: "mail sent" only tells that the e-mail is known.
                        Account known = ByEmail(email);
                        if (known != null) Log?.Invoke("account " + known.Id + ": password mail not sent (the stand-in sends no mail)");
                        return Reply(reqType, known != null ? 1 : 0);
                    }
                    case GetSavenumber:
                        // The code is the save number itself; -2 makes the game forget the account.
                        return account == null ? Reply(reqType, -2) : Reply(reqType, account.SaveNumber);
                    case GetSave:
                        if (account == null) return Reply(reqType, -2);
                        if (string.IsNullOrEmpty(account.Save)) return Reply(reqType, 0);
                        return Reply(reqType, 1, "\"" + account.Save + "\"", account.SaveNumber);
                    case SetSave:
                    {
                        string data = Field(form, "ReqData");
                        if (account == null || data.Length == 0) return Reply(reqType, 0);
                        // A device whose save number is behind the account's has not fetched the newer save yet:
                        // its save is refused, so the newer one is not overwritten.
                        if (account.SaveNumber > 0 && Int(form, "SNumber", -1) < account.SaveNumber) return Reply(reqType, 0);
                        account.Save = data;
                        account.SaveNumber++;
                        return Reply(reqType, 1, account.SaveNumber);
                    }
                    case ResetProgress:
                        if (account == null) return Reply(reqType, 0);
                        account.Save = null;
                        account.SaveNumber = 0;
                        return Reply(reqType, 1);
                    case RemoveDevice:
                        if (account == null) return Reply(reqType, 0);
                        links.Remove(did2);
                        foreach (DeviceLink same in links.Values.Where(l => l.AccountId == pid && deviceId.Length > 0 && l.DeviceId == deviceId).ToList())
                            links.Remove(same.Did2);
                        return Reply(reqType, 1);
                    case DeleteAccount:
                        if (account == null) return Reply(reqType, 0);
                        accounts.Remove(account.Id);
                        foreach (DeviceLink owned in links.Values.Where(l => l.AccountId == account.Id).ToList())
                            links.Remove(owned.Did2);
                        return Reply(reqType, 1);
                    default:
                        return null;
                }
            }
        }

        /// <summary>The account whose link Did2 exists and belongs to Pid.</summary>
        private Account Linked(int pid, int did2)
        {
            return links.TryGetValue(did2, out DeviceLink link) && link.AccountId == pid && accounts.TryGetValue(pid, out Account a) ? a : null;
        }

        private Account ByEmail(string email)
        {
            return email.Length == 0 ? null : accounts.Values.FirstOrDefault(a => a.Email == email);
        }

        /// <summary>Reuses this device's link to the account, or adds one; returns its Did2.</summary>
        private int Link(int accountId, string deviceId)
        {
            DeviceLink link = links.Values.FirstOrDefault(l => l.AccountId == accountId && l.DeviceId == deviceId);
            if (link == null)
            {
                link = new DeviceLink { Did2 = nextDid2++, AccountId = accountId, DeviceId = deviceId };
                links.Add(link.Did2, link);
            }
            return link.Did2;
        }

        private static string Reply(params object[] items)
        {
            return "[" + string.Join(",", items.Select(i => System.Convert.ToString(i, CultureInfo.InvariantCulture))) + "]";
        }

        private static string Field(IReadOnlyDictionary<string, string> form, string name)
        {
            return form.TryGetValue(name, out string value) && value != null ? value : string.Empty;
        }

        private static int Int(IReadOnlyDictionary<string, string> form, string name, int fallback)
        {
            return int.TryParse(Field(form, name).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : fallback;
        }
    }
}
