/*
 * Plain data holders. HmSkAction describes one displayed line of dialogue with its speaker, its
 * timing and integer values for each character's facial features. EpisodeInfo holds an episode
 * rule's month, day and hour bounds together with its weekday, holiday and vacation flags. Both
 * are filled only through their constructors and expose public mutable fields, with no logic of
 * their own.
 */
namespace HmSkClock
{
    // ひまさくを表示するためのデータを格納するクラス
    public class HmSkAction
    {
        // キャラクターの番号
        private const int HIMAWARI = 1;
        private const int SAKURAKO = 2;

        // セリフ
        public string serif;
        // このデータではひまわり(さくらこ)の目はどっち?
        public int himaEye;
        /// <summary>
        /// Each feature field holds an integer code for one expression part: the hima group belongs
        /// to one character and the saku group to the other.
        /// </summary>
        public int himaEyebrow;
        public int himaMouse;
        public int himaCheek;
        public int himaTere;
        public int sakuEye;
        public int sakuEyebrow;
        public int sakuMouse;
        public int sakuCheek;
        public int sakuTere;
        /// <summary>
        /// Speaker number, meant to be compared with HIMAWARI (1) or SAKURAKO (2).
        /// </summary>
        public int nSpeaker;
        public int sakuAse;
        public int himaAse;
        public int sakuPunsuka;
        public int himaPunsuka;

        // 表示する時間
        public double liveTime;
        // 次の表示までどれくらい間をおくか
        public double nextTime;

        private float dx;

        /// <summary>
        /// The parameter order differs from the field order. The sweat values come saku before
        /// hima, and so do the punsuka values, so callers must pass them in exactly that order.
        /// </summary>
        public HmSkAction(string aSerif, int aSpeaker, double aLiveTime, double aNextTime, int aHimaEye, int aHimaEyebrow, int aHimaMouse, int aHimaCheek, int aHimaTere,
          int aSakuEye, int aSakuEyebrow, int aSakuMouse, int aSakuCheek, int aSakuTere, int aSakuAse, int aHimaAse, int aSakuPunsuka, int aHimaPunsuka)
        {
            this.serif = aSerif;
            this.nSpeaker = aSpeaker;

            this.liveTime = aLiveTime;
            this.nextTime = aNextTime;

            this.himaEye = aHimaEye;
            this.himaEyebrow = aHimaEyebrow;
            this.himaMouse = aHimaMouse;
            this.himaCheek = aHimaCheek;
            this.himaTere = aHimaTere;

            this.sakuEye = aSakuEye;
            this.sakuEyebrow = aSakuEyebrow;
            this.sakuMouse = aSakuMouse;
            this.sakuCheek = aSakuCheek;
            this.sakuTere = aSakuTere;

            this.himaAse = aHimaAse;
            this.sakuAse = aSakuAse;

            this.himaPunsuka = aHimaPunsuka;
            this.sakuPunsuka = aSakuPunsuka;
        }
    }


    // エピソードのパラメータ格納
    public class EpisodeInfo
    {
        public bool isEnabled;  // エピソードのルールにチェックが入っているか

        // エピソードの時間
        public int beginHour;
        /// <summary>
        /// Begin and end values are stored as given, with no range or ordering check.
        /// </summary>
        public int endHour;
        public int beginDay;
        public int endDay;
        public int beginMonth;
        public int endMonth;

        // エピソードの曜日 Episode rules about day of week
        public bool isSunday;
        public bool isMonday;
        public bool isTuesday;
        public bool isWednesday;
        public bool isThursday;
        public bool isFriday;
        public bool isSaturday;

        // 休日 Holiday
        public bool isHoliday;
        // 休暇 Vacation
        public bool isVacation;

        /// <summary>
        /// Parameters run month, then day, then hour, each as a begin and end pair, which is the
        /// reverse of the field declaration order. For example, (true, 4, 5, 1, 31, 9, 17, …) sets
        /// beginMonth 4, endMonth 5, beginDay 1, endDay 31, beginHour 9 and endHour 17.
        /// </summary>
        public EpisodeInfo(bool enabled, int aBeginMonth, int aEndMonth, int aBeginDay, int aEndDay, int aBeginHour, int aEndHour,
          bool sunday, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool holiday, bool vacation)
        {
            this.isEnabled = enabled;
            this.beginMonth = aBeginMonth;
            this.endMonth = aEndMonth;
            this.beginDay = aBeginDay;
            this.endDay = aEndDay;
            this.beginHour = aBeginHour;
            this.endHour = aEndHour;
            isSunday = sunday;
            isMonday = monday;
            isTuesday = tuesday;
            isWednesday = wednesday;
            isThursday = thursday;
            isFriday = friday;
            isSaturday = saturday;
            isHoliday = holiday;
            isVacation = vacation;
        }
    }
}
