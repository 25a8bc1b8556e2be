/*
 * View-bindable description of one open waveform. Each property setter stores its value and raises
 * a change notification through BaseDataModel. ToString renders the whole object as JSON via
 * Newtonsoft.
 */
using Newtonsoft.Json;
using MiveVik.WpfCommon.Enums;
using MiveVik.WpfCommon.Mvvm.DataModels;

namespace UltraStation.DataModels

{
    public class WaveItemModel : BaseDataModel
    {
        /// <summary>
        /// A public field rather than a property, so setting it raises no change notification. It
        /// is null until set and is still written by ToString's JSON.
        /// </summary>
        public bool? IsSaveFileHeader = null;
        private string _fileName;
        private WaveFileType _waveType;
        private string _fileId;
        private string _filePath;
        /// <summary>
        /// Amplitude and Offset are doubles here, while InstrumentCommandParam carries Amplitude as
        /// a float.
        /// </summary>
        private double _amplitude;
        private double _offset;
        private int _pointsCount;
        private double _sampleRate;
        private int _frequency;
        private bool _isOpen;

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                this.NotifyPropertyChanged(nameof(this.FileName));
            }
        }


        public WaveFileType WaveType
        {
            get { return _waveType; }
            set
            {
                _waveType = value;
                this.NotifyPropertyChanged(nameof(this.WaveType));
            }
        }

        public string FileId
        {
            get { return _fileId; }
            set
            {
                _fileId = value;
                this.NotifyPropertyChanged(nameof(this.FileId));
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                this.NotifyPropertyChanged(nameof(this.FilePath));
            }
        }
        public double Amplitude
        {
            get { return _amplitude; }
            set
            {
                _amplitude = value;
                this.NotifyPropertyChanged(nameof(this.Amplitude));
            }
        }

        public double Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                this.NotifyPropertyChanged(nameof(this.Offset));
            }
        }

        /// <summary>
        /// PointsCount is stored independently; nothing in this class ties it to a list of points.
        /// </summary>
        public int PointsCount
        {
            get { return _pointsCount; }
            set
            {
                _pointsCount = value;
                this.NotifyPropertyChanged(nameof(this.PointsCount));
            }
        }

        public double SampleRate
        {
            get { return _sampleRate; }
            set
            {
                _sampleRate = value;
                this.NotifyPropertyChanged(nameof(this.SampleRate));
            }
        }

        /// <summary>
        /// Display text for SampleRate: 2500000 gives 2.5M, 48000 gives 48k and 999 gives 999. The
        /// SampleRate setter raises a change only for SampleRate, so a binding to this text is not
        /// told to refresh.
        /// </summary>
        public string SampleRateFormat
        {
            get
            {
                // Thresholds are checked from the largest down, so 1000000 shows as 1M and not as
                // 1000k.
                if (_sampleRate >= 1000000)
                {
                    return (_sampleRate / 1000000).ToString() + "M";
                }
                else if (_sampleRate >= 1000)
                {
                    return (_sampleRate / 1000).ToString() + "k";
                }
                return _sampleRate.ToString();
            }
        }

        public int Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                this.NotifyPropertyChanged(nameof(this.Frequency));
            }
        }
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                this.NotifyPropertyChanged(nameof(this.IsOpen));
            }
        }

        /// <summary>
        /// Serializes the public properties and fields with Newtonsoft defaults, including the
        /// computed SampleRateFormat and IsSaveFileHeader.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

    }
}
