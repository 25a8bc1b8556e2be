/*
 * Each test builds a fresh wave page over a five-point wave and checks one editing operation on
 * it. The wave is stored in the shared WavePointPool under a new GUID page id, and the view model
 * is navigated to a WaveItem with that id. Markers are set through SetXPoint as text, the edit
 * runs, and Points reads the result back from the pool. Edits are then undone and redone through
 * the page, and marker changes are watched on the test's own EventAggregator.
 */
using OxyPlot;
using Prism.Events;
using Prism.Regions;
using UltraStation.Common;
using UltraStation.DataModels;
using UltraStation.DataModels.Enums;
using UltraStation.Events;
using UltraStation.Events.EventDatas;
using UltraStation.ViewModels;

namespace UltraStation.Tests
{
    /// <summary>
    /// The page editor's edits on the page's points in WavePointPool, each undone and redone.
    /// They run apart from the VISA tests, whose stand-in instrument answers within a timeout.
    /// </summary>
    [Collection(nameof(DataSendTests))]
    public class PageEditorTests
    {
        /// <summary>
        /// Each value equals its index, so the expected arrays show which indices moved, were
        /// replaced or were removed.
        /// </summary>
        private static readonly float[] Wave = { 0, 1, 2, 3, 4 };
        /// <summary>
        /// xUnit makes a new instance for each test, so every test has its own aggregator and sees
        /// only its own XPointUpdateEvent messages.
        /// </summary>
        private readonly EventAggregator _events = new EventAggregator();
        /// <summary>
        /// The pool is a process-wide singleton; a new id each time keeps one test's points and
        /// edit history out of another's.
        /// </summary>
        private readonly string _pageId = Guid.NewGuid().ToString();
        private readonly OxyWaveItemViewModel _page;

        public PageEditorTests()
        {
            // The points are stored before navigation, under the same id that the WaveItem
            // parameter gives the page.
            WavePointPool.GetInstance().InitWaveDataWithData(_pageId, Wave);
            _page = new OxyWaveItemViewModel(null, _events);
            var parameters = new NavigationParameters();
            parameters.Add("WaveItem", new WaveItemModel { FileId = _pageId, FileName = "wave", SampleRate = 1000 });
            _page.OnNavigatedTo(new NavigationContext(parameters));
        }

        /// <summary>
        /// ToArray takes a copy, so a snapshot such as cleared keeps its values after later edits.
        /// </summary>
        private float[] Points => WavePointPool.GetInstance().GetCurrentWaveDatas(_pageId).ToArray();

        /// <summary>
        /// Markers are entered as text, the way a user types them, X1 first and then X2.
        /// </summary>
        private void SetMarkers(int x1, int x2)
        {
            _page.SetXPoint(1, x1.ToString());
            _page.SetXPoint(2, x2.ToString());
        }

        /// <summary>
        /// The edit gives the expected points and marks the page edited; undo restores the wave
        /// and redo gives the edit again.
        /// </summary>
        private void AssertEditUndoRedo(float[] before, float[] expected)
        {
            Assert.Equal(expected, Points);
            Assert.True(WavePointPool.GetInstance().HasEditHistory(_pageId));
            _page.UndoWaveform();
            Assert.Equal(before, Points);
            Assert.True(_page.RedoEnable);
            _page.RedoWaveform();
            Assert.Equal(expected, Points);
        }

        [Fact]
        public void InsertAtX1_PutsPointsBeforeX1()
        {
            // Insert at X1 = 2 puts 9, 8 between indices 1 and 2; X2 plays no part.
            SetMarkers(2, 4);
            _page.SetWaveEditType(WaveEditType.Insert);
            _page.WavePointInsert(new List<float> { 9, 8 });
            AssertEditUndoRedo(Wave, new float[] { 0, 1, 9, 8, 2, 3, 4 });
        }

        [Fact]
        public void CoverAtX1_OverwritesAndExtendsPastTheEnd()
        {
            // Cover at X1 = 3 overwrites 3 and 4 with 7 and 8, then appends 9, growing the wave
            // from 5 to 6 points.
            SetMarkers(3, 4);
            _page.SetWaveEditType(WaveEditType.Cover);
            _page.WavePointInsert(new List<float> { 7, 8, 9 });
            AssertEditUndoRedo(Wave, new float[] { 0, 1, 2, 7, 8, 9 });
        }

        /// <summary>
        /// A math result covers the section it was taken from, though X2 is before X1.
        /// </summary>
        [Fact]
        public void MathResultWithX2BeforeX1_CoversTheSection()
        {
            // With the markers at 3 and 1, the section is indices 1 to 3, and 7, 8, 9 replace 1,
            // 2, 3.
            SetMarkers(3, 1);
            _page.SetWaveEditType(WaveEditType.Cover);
            _page.WavePointInsert(new List<float> { 7, 8, 9 });
            AssertEditUndoRedo(Wave, new float[] { 0, 7, 8, 9, 4 });
        }

        [Fact]
        public void ClearThenPasteSection_RemovesAndRestoresX1ToX2()
        {
            // The copy takes indices 1 to 3 and the clear removes them. Pasting in Insert mode
            // later puts 1, 2, 3 back between 0 and 4.
            SetMarkers(3, 1);
            _page.CopyWavePoints();
            _page.ClearWavePoints();
            AssertEditUndoRedo(Wave, new float[] { 0, 4 });

            float[] cleared = Points;
            _page.SetWaveEditType(WaveEditType.Insert);
            _page.PasteWavePoints();
            AssertEditUndoRedo(cleared, Wave);
        }

        [Fact]
        public void Mirrors_FlipTheSectionSidewaysAndUpsideDown()
        {
            // Indices 0 to 2 are reversed; the vertical mirror then negates that same section,
            // giving -2, -1, 0.
            SetMarkers(0, 2);
            _page.HorizontalMirrorWavePoints();
            float[] flipped = { 2, 1, 0, 3, 4 };
            AssertEditUndoRedo(Wave, flipped);

            _page.VerticalMirrorWavePoints();
            AssertEditUndoRedo(flipped, new float[] { -2, -1, 0, 3, 4 });
        }

        [Fact]
        public void X1TextOutOfRange_IsRefusedAndTheOldValueSentBack()
        {
            var sent = new List<XPointUpdateEventData>();
            _events.GetEvent<XPointUpdateEvent>().Subscribe(sent.Add);
            // 4 is the last index of the five points and is accepted; 5 is refused. Each call
            // sends an update, the second one carrying the kept value "4".
            _page.SetXPoint(1, "4");
            _page.SetXPoint(1, "5");
            Assert.Equal(4, _page.X1Point);
            Assert.Equal("4", _page.X1Position);
            Assert.Equal(new[] { "4", "4" }, sent.Select(s => s.NewXPoint));
        }

        [Fact]
        public void ClearThatShortensTheWave_SendsTheMovedMarkers()
        {
            // Clearing indices 3 and 4 leaves 0, 1, 2, so both markers move to the last index, 2,
            // and each move is sent as marker number:position.
            SetMarkers(3, 4);
            var sent = new List<XPointUpdateEventData>();
            _events.GetEvent<XPointUpdateEvent>().Subscribe(sent.Add);
            _page.ClearWavePoints();
            Assert.Equal(new[] { "1:2", "2:2" }, sent.Select(s => $"{s.CheckedX}:{s.NewXPoint}"));
        }

        [Fact]
        public void ZoomIn_HalvesTheViewAroundTheCheckedMarker()
        {
            // The plot view updates the model when it draws the page.
            ((IPlotModel)_page.MainPlotModel).Update(true);
            // The view 0 to 4 is halved to width 2 around X1 at 1, giving 0 to 2.
            SetMarkers(1, 4);
            _page.MainViewZoomInOrOut("ZoomIn");
            var axis = _page.MainPlotModel.Axes[0];
            Assert.Equal((0.0, 2.0), (axis.ActualMinimum, axis.ActualMaximum));
        }
    }
}
