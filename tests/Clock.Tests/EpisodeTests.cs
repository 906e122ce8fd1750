/*
 * xUnit tests that decode the episode zips found under episodes/ in the test output folder and
 * check their contents. ReadZip opens a zip with DotNetZip and turns every entry into an Episode.
 * It asserts that each one has episodeinfo and at least one action, then returns them keyed by
 * entry name in zip order. The tests check malformed input, the hour order of the periodic zip,
 * rule and face values in the random zip, and the exact file names in the special-day zips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using HmSkClock;
using Ionic.Zip;
using Xunit;

namespace Clock.Tests
{
    public class EpisodeTests
    {
        // Reads a zip shipped in src/ with the same DotNetZip calls MainWindow makes.
        private static List<KeyValuePair<string, Episode>> ReadZip(string name)
        {
            var episodes = new List<KeyValuePair<string, Episode>>();
            using (Stream zipStream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "episodes", name)))
            using (ZipFile zip = ZipFile.Read(zipStream))
            {
                foreach (ZipEntry e in zip)
                {
                    // The buffer is sized from the entry. Rewinding after Extract makes Episode
                    // read from the first byte rather than from the end.
                    var ms = new MemoryStream((int)e.UncompressedSize);
                    e.Extract(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    Episode epi = new Episode(ms);
                    Assert.NotNull(epi.episodeinfo);
                    Assert.NotEmpty(epi.actions);
                    episodes.Add(new KeyValuePair<string, Episode>(e.FileName, epi));
                }
            }
            return episodes;
        }

        [Fact]
        public void BytesThatAreNoEpisodeThrow()
        {
            // Fifteen zero bytes must fail with OverflowException, and 48 bytes that are not
            // encrypted data must fail decryption with CryptographicException.
            Assert.Throws<OverflowException>(() => new Episode(new MemoryStream(new byte[15])));

            byte[] notEncrypted = Enumerable.Range(0, 48).Select(i => (byte)(i * 7 + 3)).ToArray();
            Assert.Throws<CryptographicException>(() => new Episode(new MemoryStream(notEncrypted)));
        }

        [Fact]
        public void PeriodicEpisodesComeInHourOrder()
        {
            var episodes = ReadZip("episode_p.zip");

            // Entry order matters: entry n must cover exactly hour n, from 0 to 23.
            Assert.Equal(24, episodes.Count);
            for (int hour = 0; hour < 24; hour++)
            {
                Assert.Equal(hour, episodes[hour].Value.episodeinfo.beginHour);
                Assert.Equal(hour, episodes[hour].Value.episodeinfo.endHour);
            }
        }

        [Fact]
        public void RandomEpisodesCarryTheirRulesAndFaces()
        {
            var entries = ReadZip("episode.zip");
            var episodes = entries.Select(p => p.Value).ToList();
            // sday and eday give each date a day number based on 31 days per month, so Dec 25 is
            // 11*31+25 = 366 and Jan 5 is 5. A start above the end marks a range that crosses the
            // new year.
            Func<EpisodeInfo, int> sday = info => (info.beginMonth - 1) * 31 + info.beginDay;
            Func<EpisodeInfo, int> eday = info => (info.endMonth - 1) * 31 + info.endDay;

            Assert.Contains(episodes, e => sday(e.episodeinfo) > eday(e.episodeinfo));
            // Hour ranges may also wrap past midnight, and at least one episode must use exactly
            // hours 2 to 6.
            Assert.Contains(episodes, e => e.episodeinfo.beginHour > e.episodeinfo.endHour);
            Assert.Contains(episodes, e => e.episodeinfo.beginHour == 2 && e.episodeinfo.endHour == 6);
            // The holiday flag and the Monday flag must each occur without the other day flags.
            Assert.Contains(episodes, e => e.episodeinfo.isHoliday && !e.episodeinfo.isMonday && !e.episodeinfo.isSunday);
            Assert.Contains(episodes, e => e.episodeinfo.isMonday && !e.episodeinfo.isSunday && !e.episodeinfo.isHoliday);

            // Every day at every hour: Sakurako asks, Himawari gets angry, Sakurako sweats.
            Episode everyday = entries.Single(p => p.Key == "everyday.hmsk").Value;
            // The speaker codes match SerifWindow2's constants, SAKURAKO 2 and HIMAWARI 1,
            // alternating across four actions.
            Assert.Equal(new[] { 2, 1, 2, 1 }, everyday.actions.Select(a => a.nSpeaker));
            HmSkAction angry = everyday.actions[1];
            // Five face fields of the second action are packed into one array, so a single
            // assertion checks them all in order against the stored values, -1 included.
            Assert.Equal(new[] { -1, 2, 4, 1, -1 }, new[] { angry.himaEye, angry.himaEyebrow, angry.himaMouse, angry.himaPunsuka, angry.sakuPunsuka });
            HmSkAction sweat = everyday.actions[2];
            Assert.Equal(new[] { 3, 1, -1 }, new[] { sweat.sakuEyebrow, sweat.sakuAse, sweat.himaAse });
            Assert.Equal(4.0, sweat.liveTime);
            // The last action sets sakuAse and himaPunsuka back to 0.
            Assert.Equal(new[] { 0, 0 }, new[] { everyday.actions[3].sakuAse, everyday.actions[3].himaPunsuka });
        }

        [Fact]
        public void SpecialDayZipsHoldTheNamesTheCodeAsksFor()
        {
            var expected = new Dictionary<string, string[]>
            {
                ["holiday.zip"] = new[] { "gantan", "seijin", "kenkoku", "syunbun", "showa", "kenpo", "midori", "kodomo", "gw", "umi",
                                          "syubun", "keiro", "taiiku", "bunka", "kinro", "tenno", "hinamatsuri", "aprilfool",
                                          "tanabata", "obon", "halloween", "christmas", "ohmisoka", "christmas_eve" },
                ["birthday.zip"] = new[] { "akari", "chinatsu", "kyoko", "yui", "ayano", "chitose", "sakurako", "himawari",
                                           "chiduru", "rise", "nana", "nadeshiko" },
                ["special1.zip"] = new[] { "anime1", "anime2", "anime3" },
            };
            foreach (var zip in expected)
            {
                // Both lists are sorted, so entry order does not matter, but a missing, extra or
                // duplicated name fails the test.
                var names = ReadZip(zip.Key).Select(p => p.Key).OrderBy(n => n);
                Assert.Equal(zip.Value.Select(n => n + ".hmsk").OrderBy(n => n), names);
            }
        }
    }
}
