/*
 * Counts a transfer's bytes from a starting offset. Progress includes bytes already on disk, while
 * the speed covers only this run. Static helpers format speed, size and time for display.
 */
using System;

namespace GVDownloader.Main {
    public class TransferStatistics {
        private long Offset;
        private long Size;
        private DateTime Started = DateTime.Now;

        // Offset: bytes already on disk, counted as received but not in the speed.
        public TransferStatistics(long Offset) {
            this.Offset = Offset;
            this.Size = Offset;
        }

        public long TransferSize {
            get { return this.Size; }
        }

        public void Add(int Bytes) {
            this.Size += Bytes;
        }

        public TimeSpan ElapsedTime() {
            return DateTime.Now - this.Started;
        }

        // KB/s of this transfer
        public double AverageTransferSpeed() {
            double Seconds = ElapsedTime().TotalSeconds;
            if(Seconds <= 0) {
                return 0;
            }
            // For example, an offset of 300 with 700 bytes added after 2 seconds gives 700 / 1024
            // / 2, about 0.34 KB/s.
            return (this.Size - this.Offset) / 1024.0 / Seconds;
        }

        // Percent of length received; 0 while the length is unknown.
        public double Progress(long Length) {
            if(Length < 1) {
                return 0;
            }
            // An offset of 300 against a length of 1000 gives 30. The result is capped at 100 when
            // more arrives than the stated length.
            return Math.Min(100.0, this.Size * 100.0 / Length);
        }

        public static String ToKBS(double Speed) {
            return String.Format("{0:F2}", Speed);
        }

        public static String DataLength(double Bytes) {
            // The thresholds are binary, so 1.5 × 1024 × 1024 bytes gives "1.5 MB". The decimal
            // sign follows the current culture.
            if(Bytes < 1024 * 1024) {
                return String.Format("{0:0.#} KB", Bytes / 1024);
            }
            if(Bytes < 1024 * 1024 * 1024) {
                return String.Format("{0:0.#} MB", Bytes / (1024 * 1024));
            }
            return String.Format("{0:0.#} GB", Bytes / (1024 * 1024 * 1024));
        }

        public static String ToTimeString(TimeSpan Time) {
            // Hours are total hours, so 3725 s gives 01:02:05, and a span of a day or more keeps
            // counting past 24.
            return String.Format("{0:00}:{1:00}:{2:00}", (int)Time.TotalHours, Time.Minutes, Time.Seconds);
        }
    }
}
