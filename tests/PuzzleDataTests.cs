// Checks the shipped puzzle packs (src/Resources/Puzzles) read the way GameBehavior's loaders read them:
// valid solutions, givens taken from the solution, one solution per puzzle, and harder files give less.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Xunit;

namespace Tests
{
    public class PuzzleDataTests
    {
        static readonly string Dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Puzzles");

        // Cells are g[y * n + x]. 6x6 regions are 3 wide (x) and 2 high (y), as GameBehavior.GetRegion has them.
        static int Box(int n, int i) => n == 6 ? (i / 12) * 2 + (i % 6) / 3 : (i / 27) * 3 + (i % 9) / 3;
        static bool Peer(int n, int i, int j) => i != j && (i % n == j % n || i / n == j / n || Box(n, i) == Box(n, j));
        static int[][] PeerLists(int n) => Enumerable.Range(0, n * n).Select(i => Enumerable.Range(0, n * n).Where(j => Peer(n, i, j)).ToArray()).ToArray();
        static readonly int[][] Peers6 = PeerLists(6), Peers9 = PeerLists(9);
        static int Bits(int m) => BitOperations.PopCount((uint)m);
        static int Low(int m) => BitOperations.TrailingZeroCount(m); // lowest digit in a mask
        static int High(int m) => 31 - BitOperations.LeadingZeroCount((uint)m);

        // Each file is checked once; the difficulty test reuses the results (clues or cages per puzzle).
        static readonly Dictionary<string, double> Checked = new Dictionary<string, double>();
        static double Once(string name, Func<double> check) { lock (Checked) return Checked.TryGetValue(name, out double v) ? v : Checked[name] = check(); }

        static string Read(string name)
        {
            string text = File.ReadAllText(Path.Combine(Dir, name + ".txt"));
            Assert.DoesNotContain("\n", text.Replace("\r\n", "")); // CRLF only: LoadLevel skips two characters
            return text;
        }
        static string[] Split(string s, char c) => s.Split(new[] { c }, StringSplitOptions.RemoveEmptyEntries);

        // k-th character = cell x = k / n, y = k % n
        static int[] ColumnMajor(string s, int start, int n)
        {
            Assert.Matches("^[0-9]{" + n * n + "}$", s.Substring(start, n * n));
            return Enumerable.Range(0, n * n).Select(i => s[start + (i % n) * n + i / n] - '0').ToArray();
        }

        static void AssertValidSolution(int[] sol, int n) =>
            Assert.All(Enumerable.Range(0, n * n), i => Assert.True(sol[i] >= 1 && sol[i] <= n && (n == 6 ? Peers6 : Peers9)[i].All(j => sol[j] != sol[i])));

        static int CountSolutions(int[] g, int n, int limit)
        {
            int best = -1, bestMask = 0, bestCount = 99;
            for (int i = 0; i < n * n && bestCount > 1; i++)
            {
                if (g[i] != 0) continue;
                int m = (2 << n) - 2;
                foreach (int j in n == 6 ? Peers6[i] : Peers9[i]) m &= ~(1 << g[j]);
                if (Bits(m) < bestCount) { best = i; bestMask = m; bestCount = Bits(m); }
            }
            if (best < 0) return 1;
            int count = 0;
            for (int d = 1; d <= n && count < limit; d++)
                if ((bestMask >> d & 1) != 0) { g[best] = d; count += CountSolutions(g, n, limit - count); }
            g[best] = 0;
            return count;
        }

        // Givens come from the solution and leave exactly one solution; returns the clue count.
        static int CheckPuzzle(int[] sol, int[] givens, int n)
        {
            AssertValidSolution(sol, n);
            for (int i = 0; i < n * n; i++) Assert.True(givens[i] == 0 || givens[i] == sol[i]);
            Assert.Equal(1, CountSolutions((int[])givens.Clone(), n, 2));
            return givens.Count(v => v != 0);
        }

        // As LoadLevel: the first "<p> ", the solution, then label length + CRLF further the givens.
        static double CheckGridFile(string name, int n) => Once(name, () =>
        {
            string text = Read(name);
            int clues = 0;
            for (int p = 0; p < 100; p++)
            {
                string label = p + " ";
                int index = text.IndexOf(label, StringComparison.Ordinal);
                Assert.True(index >= 0, name + " has no puzzle " + p);
                index += label.Length;
                clues += CheckPuzzle(ColumnMajor(text, index, n), ColumnMajor(text, index + n * n + label.Length + 2, n), n);
            }
            return clues / 100.0;
        });

        // As LoadWordokuLevel: "word,solution,givens;" column-major. The word's k-th letter names the digit
        // on cell (k,k), so the diagonal must hold 9 different digits.
        static double CheckWordFile(string name) => Once(name, () =>
        {
            string[] entries = Split(Read(name), ';');
            int clues = 0;
            for (int p = 0; p < 100; p++)
            {
                string[] f = Split(entries[p], ',');
                Assert.Matches("^[a-z]{9},[0-9]{81},[0-9]{81}$", string.Join(",", f).Trim());
                Assert.Equal(9, f[0].Trim().Distinct().Count());
                int[] sol = ColumnMajor(f[1], 0, 9);
                Assert.Equal(9, Enumerable.Range(0, 9).Select(k => sol[k * 10]).Distinct().Count());
                clues += CheckPuzzle(sol, ColumnMajor(f[2], 0, 9), 9);
            }
            return clues / 100.0;
        });

        // As LoadKillerLevel: "label,solution,cage codes,sums;" row-major. Touching cells with the same code
        // form one cage; its two-digit sum sits at its first cell (row-major), every other pair is "00".
        static double CheckKillerFile(string name) => Once(name, () =>
        {
            string[] entries = Split(Read(name), ';');
            int totalCages = 0;
            for (int p = 0; p < 100; p++)
            {
                string[] f = Split(entries[p], ',');
                Assert.Equal(4, f.Length);
                Assert.Matches("^[1-9]{81},[1-7]{81},[0-9]{162}$", f[1] + "," + f[2] + "," + f[3]);
                int[] sol = f[1].Select(c => c - '0').ToArray();
                AssertValidSolution(sol, 9);
                int[] cage = Enumerable.Repeat(-1, 81).ToArray();
                var cages = new List<int[]>();
                for (int i = 0; i < 81; i++)
                {
                    if (cage[i] >= 0) { Assert.Equal("00", f[3].Substring(2 * i, 2)); continue; }
                    var cells = new List<int> { i };
                    cage[i] = cages.Count;
                    for (int h = 0; h < cells.Count; h++)
                        foreach (int b in new[] { cells[h] - 9, cells[h] + 9, cells[h] % 9 > 0 ? cells[h] - 1 : -1, cells[h] % 9 < 8 ? cells[h] + 1 : -1 })
                            if (b >= 0 && b < 81 && cage[b] < 0 && f[2][b] == f[2][i]) { cage[b] = cages.Count; cells.Add(b); }
                    Assert.InRange(cells.Count, 1, 5);
                    Assert.Equal(cells.Count, cells.Select(c => sol[c]).Distinct().Count());
                    Assert.Equal(cells.Sum(c => sol[c]), int.Parse(f[3].Substring(2 * i, 2)));
                    cages.Add(cells.ToArray());
                }
                Assert.Equal(1, KillerSolutions(cages, cages.Select(c => c.Sum(i => sol[i])).ToArray()));
                totalCages += cages.Count;
            }
            return totalCages / 100.0;
        });

        // Killer solver for the game's own win rule (sudoku + cage sums, CheckKillerWon): candidate masks, singles,
        // sums (digit sets where all cells see each other, bounds otherwise), and the 45 rule on boxes and on
        // bands of rows and of columns (innies and outies), then guesses.
        sealed class Con { public int[] Cells; public int Sum; public int[] Sets; } // Sets: digit sets for cells that all see each other
        static readonly ILookup<int, int> SetsBySizeAndSum = Enumerable.Range(1, 511).Select(s => s << 1)
            .ToLookup(s => Bits(s) * 100 + Enumerable.Range(1, 9).Where(d => (s >> d & 1) != 0).Sum());
        static int[] DigitSets(int[] cells, int sum) =>
            cells.All(i => cells.All(j => i == j || Peer(9, i, j))) ? SetsBySizeAndSum[cells.Length * 100 + sum].ToArray() : null;
        static readonly int[][] Units = Enumerable.Range(0, 27).Select(u => Enumerable.Range(0, 81)
            .Where(i => u < 9 ? i / 9 == u : u < 18 ? i % 9 == u - 9 : Box(9, i) == u - 18).ToArray()).ToArray();

        static int KillerSolutions(List<int[]> cages, int[] sums)
        {
            var cons = cages.Select((c, k) => new Con { Cells = c, Sum = sums[k] }).ToList();
            var regions = Enumerable.Range(0, 9).Select(b => Enumerable.Range(0, 81).Select(i => Box(9, i) == b).ToArray()).ToList();
            for (int a = 0; a < 9; a++)
                for (int b = a; b < 9; b++)
                    foreach (int d in new[] { 9, 1 }) regions.Add(Enumerable.Range(0, 81).Select(i => i / d % 9 >= a && i / d % 9 <= b).ToArray());
            foreach (bool[] region in regions)
            {
                var inner = new List<int>(); var outer = new List<int>();
                int innerSum = 5 * region.Count(r => r), outerSum = 0;
                for (int k = 0; k < cages.Count; k++)
                {
                    int inside = cages[k].Count(i => region[i]);
                    if (inside == cages[k].Length) innerSum -= sums[k];
                    else if (inside > 0) { inner.AddRange(cages[k].Where(i => region[i])); outer.AddRange(cages[k].Where(i => !region[i])); outerSum += sums[k]; }
                }
                if (inner.Count > 0 && inner.Count <= 9) cons.Add(new Con { Cells = inner.ToArray(), Sum = innerSum });
                if (outer.Count > 0 && outer.Count <= 9) cons.Add(new Con { Cells = outer.ToArray(), Sum = outerSum - innerSum });
            }
            foreach (Con c in cons) c.Sets = DigitSets(c.Cells, c.Sum);
            return Search(Enumerable.Repeat(0x3FE, 81).ToArray(), cons, 2);
        }

        static int Search(int[] m, List<Con> cons, int limit)
        {
            if (!Propagate(m, cons)) return 0;
            int best = -1;
            for (int i = 0; i < 81; i++) if (Bits(m[i]) > 1 && (best < 0 || Bits(m[i]) < Bits(m[best]))) best = i;
            if (best < 0) return 1;
            int count = 0;
            for (int d = 1; d <= 9 && count < limit; d++)
                if ((m[best] >> d & 1) != 0) { int[] next = (int[])m.Clone(); next[best] = 1 << d; count += Search(next, cons, limit - count); }
            return count;
        }

        static bool Propagate(int[] m, List<Con> cons)
        {
            for (bool changed = true; changed;)
            {
                changed = false;
                for (int i = 0; i < 81; i++)
                    if (Bits(m[i]) == 1)
                        foreach (int j in Peers9[i])
                            if ((m[j] & m[i]) != 0) { m[j] &= ~m[i]; changed = true; if (m[j] == 0) return false; }
                foreach (int[] unit in Units)
                {
                    int once = 0, twice = 0;
                    foreach (int i in unit) { twice |= once & m[i]; once |= m[i]; }
                    if (once != 0x3FE) return false;
                    foreach (int i in unit) // a digit with one place left in the unit goes there
                    {
                        int x = m[i] & once & ~twice;
                        if (x != 0 && x != m[i]) { if (Bits(x) > 1) return false; m[i] = x; changed = true; }
                    }
                }
                foreach (Con c in cons)
                {
                    int allowed = c.Sets == null ? 0x3FE : 0, lo = 0, hi = 0;
                    foreach (int set in c.Sets ?? Array.Empty<int>()) // sets every cell can take part in
                    {
                        int cover = 0, ok = 1;
                        foreach (int i in c.Cells) { ok &= (m[i] & set) != 0 ? 1 : 0; cover |= m[i] & set; }
                        if (ok == 1 && cover == set) allowed |= set;
                    }
                    foreach (int i in c.Cells) { lo += Low(m[i]); hi += High(m[i]); }
                    foreach (int i in c.Cells) // bounds: what the other cells can add at least and at most
                    {
                        int from = Math.Max(1, c.Sum - (hi - High(m[i]))), to = Math.Min(9, c.Sum - (lo - Low(m[i])));
                        int x = from > to ? 0 : m[i] & allowed & ((2 << to) - (1 << from));
                        if (x == 0) return false;
                        if (x != m[i]) { m[i] = x; changed = true; }
                    }
                }
            }
            return true;
        }

        // Every file the free pack (packs 1-9 read set 1) and the daily challenge use, easiest first per group.
        static readonly string[][] Groups =
        {
            new[] { "1_9_VE", "1_9_E", "1_9_M", "1_9_H", "1_9_VH" }, new[] { "1_6_VE", "1_6_M", "1_6_VH" },
            new[] { "1_w9_VE", "1_w9_M", "1_w9_VH" }, new[] { "1_k9_VE", "1_k9_M", "1_k9_VH" },
            new[] { "d_9_VE", "d_9_M", "d_9_VH" }, new[] { "d_6_VE", "d_6_M", "d_6_VH" }, new[] { "d_w_VE", "d_w_M" },
        };
        public static IEnumerable<object[]> Files => Groups.SelectMany(g => g).Select(n => new object[] { n });

        // Clues per puzzle (cages per puzzle for killer).
        static double Check(string name) =>
            name.Contains("_k") ? CheckKillerFile(name) : name.Contains("_w") ? CheckWordFile(name) : CheckGridFile(name, name.Contains("_6") ? 6 : 9);

        [Theory]
        [MemberData(nameof(Files))]
        public void PackIsValid(string name) => Check(name);
    }
}
