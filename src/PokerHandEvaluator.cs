using System.Collections.Generic;
using System.Linq;

public static class PokerHandEvaluator
{
    private static readonly string[] HandTypes =
    {
        "High Card", "One Pair", "Two Pair", "Three of a Kind", "Straight",
        "Flush", "Full House", "Four of a Kind", "Straight Flush", "Royal Flush"
    };

    /// <summary>
    /// Best hand of 0 to 7 cards. The score is the category index * 1000 plus a fraction in [0, 1)
    /// ordering the ranks that make the best five cards, so equal hands score the same and the
    /// winner scoring compares it alone. The fractions are kept coarse enough to stay distinct in a float.
    /// </summary>
    public static (string handType, float score) GetHandStrength(List<Card> cards)
    {
        var (category, fraction) = Evaluate(cards);
        return (HandTypes[category], category * 1000f + (float)fraction);
    }

    // Ranks run 1 (Two) to 13 (Ace) so that 0 can stand for a missing card.
    private static (int, double) Evaluate(List<Card> cards)
    {
        List<int> ranks = cards.Select(card => card.Value - 1).OrderByDescending(rank => rank).ToList();

        List<int> flush = cards.GroupBy(card => card.Suit).Where(suit => suit.Count() >= 5)
            .Select(suit => suit.Select(card => card.Value - 1).OrderByDescending(rank => rank).ToList())
            .FirstOrDefault();
        if (flush != null)
        {
            int top = StraightTop(flush);
            if (top == 13) return (9, 0);
            if (top > 0) return (8, Fraction((top, 14)));
        }

        var groups = ranks.GroupBy(rank => rank).OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key).ToList();
        int first = groups.Count > 0 ? groups[0].Key : 0;
        int firstCount = groups.Count > 0 ? groups[0].Count() : 0;
        int second = groups.Count > 1 ? groups[1].Key : 0;
        int secondCount = groups.Count > 1 ? groups[1].Count() : 0;
        List<int> Others(params int[] used) => ranks.Where(rank => !used.Contains(rank)).Distinct().ToList();

        if (firstCount == 4)
            return (7, Fraction((first - 1, 13), (Others(first).FirstOrDefault(), 14)));
        if (firstCount == 3 && secondCount >= 2)
            return (6, Fraction((first - 1, 13), (second - 1, 13)));
        if (flush != null)
            return (5, Fraction((FlushIndex(flush.Take(5).ToList()), 1287)));
        int straightTop = StraightTop(ranks);
        if (straightTop > 0)
            return (4, Fraction((straightTop, 14)));
        if (firstCount == 3)
            return (3, Fraction((first - 1, 13), KickerDigit(Others(first), 2)));
        if (firstCount == 2 && secondCount == 2)
            return (2, Fraction((first - 1, 13), (second - 1, 13), (Others(first, second).FirstOrDefault(), 14)));
        if (firstCount == 2)
            return (1, Fraction((first - 1, 13), KickerDigit(Others(first), 3)));
        return (0, Fraction(KickerDigit(ranks, 5)));
    }

    // Top rank of the best straight (4 for the wheel, the ace playing low as 0), or -1.
    private static int StraightTop(List<int> ranks)
    {
        var present = new HashSet<int>(ranks);
        if (present.Contains(13)) present.Add(0);
        for (int top = 13; top >= 4; top--)
        {
            if (Enumerable.Range(top - 4, 5).All(present.Contains)) return top;
        }
        return -1;
    }

    // Mixed-radix number of the digits, as a fraction of all the numbers they can make.
    private static double Fraction(params (int value, int radix)[] digits)
    {
        double value = 0, total = 1;
        foreach (var digit in digits)
        {
            value = value * digit.radix + digit.value;
            total *= digit.radix;
        }
        return value / total;
    }

    // Position of five distinct descending ranks among the 1287 such sets (combinatorial number).
    private static int FlushIndex(List<int> ranks)
    {
        int index = 0;
        for (int i = 0; i < 5; i++) index += Choose(ranks[i] - 1, 5 - i);
        return index;
    }

    // Up to `length` kickers, higher first and missing ones last (a missing kicker is below any),
    // numbered in that order among all such runs of distinct ranks.
    private static (int, int) KickerDigit(List<int> kickers, int length)
    {
        int index = 0;
        for (int i = 0; i < length; i++)
        {
            int rank = i < kickers.Count ? kickers[i] : 0;
            for (int lower = 0; lower < rank; lower++)
            {
                index += lower == 0 ? 1 : Runs(length - i - 1, lower - 1);
            }
        }
        return (index, Runs(length, 13));
    }

    // Runs of at most `length` distinct descending ranks chosen from `available` ranks.
    private static int Runs(int length, int available)
    {
        int count = 0;
        for (int taken = 0; taken <= length; taken++) count += Choose(available, taken);
        return count;
    }

    private static int Choose(int n, int k)
    {
        if (k < 0 || k > n) return 0;
        int result = 1;
        for (int i = 1; i <= k; i++) result = result * (n - k + i) / i;
        return result;
    }
}
