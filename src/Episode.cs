/*
 * Turns an encrypted episode stream into playable data. The stream's first 16 bytes are the
 * AES-CBC IV and the rest is the ciphertext, decrypted with a 256-bit key computed in code. The
 * resulting UTF-8 JSON gives the episode's schedule, which becomes an EpisodeInfo, and a "serifs"
 * array, which becomes one HmSkAction per entry in array order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Codeplex.Data;
using System.Security.Cryptography;
using System.IO;

namespace HmSkClock
{
    public class Episode
    {
        /// <summary>
        /// Speaker codes passed to HmSkAction; a speaker string matching neither name keeps code 0.
        /// </summary>
        private const int HIMAWARI = 1;
        private const int SAKURAKO = 2;


        /// <summary>
        /// Filled in the same order as the JSON "serifs" array; stays empty if parsing yields null.
        /// </summary>
        public List<HmSkAction> actions;
        public EpisodeInfo episodeinfo;

        public Episode(MemoryStream ms)
        {
            actions = new List<HmSkAction>();
            string json;
            AesCryptoServiceProvider p = new AesCryptoServiceProvider();
            p.BlockSize = 128;
            p.KeySize = 256;
            p.Mode = CipherMode.CBC;
            p.Padding = PaddingMode.PKCS7;
            Encoding.UTF8.GetBytes("<password>");

            //パスワードはebook化するうえでdllにパスの文字列直書きはまずいうんぬんで、プログラムで演算することでこのコンパイル済みバイナリから直接文字列見えないようにした　
            byte[] blist = new byte[32];
            // Builds the 32 key bytes, matching KeySize 256, from each index through a fixed
            // trigonometric formula, so the key is the same on every run.
            for (int i = 0; i < 32; i++)
            {
                double target = i;
                blist[i] = (byte)((Math.Sin(target) + Math.Cos(-target * target) - Math.Cos(-target - 30) + Math.Sin(target * target) + 1.5) / 4 * 255);

            }
            p.Key = blist;

            //ivを先頭16文字取得してそれをパスに使い、残りをデータ部分の暗号とする
            byte[] new_iv = new byte[16];
            // Reads from the stream's current position, so the caller must leave it at the start;
            // a stream shorter than 16 bytes gives a negative size here and throws.
            byte[] value = new byte[ms.Length - 16];
            ms.Read(new_iv, 0, 16);
            ms.Read(value, 0, value.Length);

            p.IV = new_iv;
            p.CreateDecryptor().Dispose();
            using (ICryptoTransform decryptor = p.CreateDecryptor())
            {
                // Removes the PKCS7 padding; a wrong key or corrupted data throws
                // CryptographicException here instead of returning text.
                byte[] result = decryptor.TransformFinalBlock(value, 0, value.Length);
                    json = Encoding.UTF8.GetString(result);
            }
            p.Dispose();

            dynamic dataset = DynamicJson.Parse(json);
            // On null, episodeinfo remains null while actions is already an empty list.
            if (dataset == null)
                return;

            //データセットの取り出し
            var hourbegin = dataset["hourbegin"];
            var hourend = dataset["hourend"];
            var daybegin = dataset["daybegin"];
            var dayend = dataset["dayend"];
            var monthbegin = dataset["monthbegin"];
            var monthend = dataset["monthend"];
            var issunday = dataset["issunday"];
            var ismonday = dataset["ismonday"];
            var istuesday = dataset["istuesday"];
            var iswednesday = dataset["iswednesday"];
            var isthursday = dataset["isthursday"];
            var isfriday = dataset["isfriday"];
            var issaturday = dataset["issaturday"];
            var isholiday = dataset["isholiday"];
            var isvacation = dataset["isvacation"];

            //エピソード情報すぐゲット
            episodeinfo = new EpisodeInfo(true, (int)monthbegin, (int)monthend, (int)daybegin, (int)dayend,
                                          (int)hourbegin, (int)hourend, (bool)issunday, (bool)ismonday, (bool)istuesday, (bool)iswednesday,
                                          (bool)isthursday, (bool)isfriday, (bool)issaturday, (bool)isholiday, (bool)isvacation);
            //セリフデータ収集
            foreach (dynamic si in dataset["serifs"])
            {
                string s = si["serif"];
                s.Replace("\n", "\\n");
                string sp = si["speaker"];
                int sn = 0;
                // Matching is exact and case-sensitive.
                if (sp == "sakurako") sn = SAKURAKO;
                else if (sp == "himawari") sn = HIMAWARI;
                double dura = (double)si["duration"];
                double next = (double)si["nextTime"];
                int emo_ex = (int)si["himaEye"];
                int emo_ey = (int)si["himaEyebrow"];
                int emo_em = (int)si["himaMouse"];
                int emo_ec = (int)si["himaCheek"];
                int emo_etere = (int)si["himaTere"];
                int emo_sk_ex = (int)si["sakuEye"];
                int emo_sk_ey = (int)si["sakuEyebrow"];
                int emo_sk_em = (int)si["sakuMouse"];
                int emo_sk_ec = (int)si["sakuCheek"];
                int emo_sk_etere = (int)si["sakuTere"];
                int emo_sk_eas = (int)si["sakuAse"];
                int emo_eas = (int)si["himaAse"];
                int emo_sk_epun = (int)si["sakuPunsuka"];
                int emo_epun = (int)si["himaPunsuka"];
                // Arguments are positional; the Ase and Punsuka pairs pass Sakurako's value before
                // Himawari's, the reverse of the earlier groups, so keep this order when editing.
                actions.Add(new HmSkAction(s, sn, dura, next, emo_ex, emo_ey, emo_em, emo_ec, emo_etere, emo_sk_ex, emo_sk_ey, emo_sk_em,
                                           emo_sk_ec, emo_sk_etere, emo_sk_eas, emo_eas, emo_sk_epun, emo_epun));
            }
        }
    }
}
