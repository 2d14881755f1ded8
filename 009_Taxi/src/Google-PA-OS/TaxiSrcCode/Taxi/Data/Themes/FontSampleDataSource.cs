/*
 * A table source filled at construction with thirty font sample rows.
 */
using Zaltelio.UI.Settings;
using Zaltelio.UI.Theming;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Themes {
    public class FontSampleDataSource : TableDataSource {
        private const int MaxSamples = 30;

        public FontSampleDataSource() {
            CreateSamples();
        }

        private void CreateSamples() {
            // The loop starts at 1 and includes MaxSamples, so the rows carry numbers 1 through
            // 30, not 0 through 29.
            for (int i = 1; i <= MaxSamples; i++) {
                Add(new FontSampleDataRow(i));
            }
        }
    }
}
