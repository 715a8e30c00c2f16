/*
 * Models for the rows of a recurring-schedule editor, each built on WoRecurringModel or
 * RepeatEveryTemplate with a fixed number handed to the base constructor. RepeatOnTemplate holds
 * seven weekday flags and, whenever one really changes, hands its owner a fresh dictionary of all
 * seven, keyed 0 for Monday through 6 for Sunday. EndAfterOccurrence turns change notifications
 * for the inherited Text property into a plain string callback. The quarterly and semi-annual
 * templates keep a zero-based SelectedIndex and the inherited one-based Every value in step in
 * both directions, using the equality guard in the SelectedIndex setter to stop the round trip.
 */
using System;
using System.Collections.Generic;
using jalneRo;

namespace WorkOrder.Model
{
    /// <summary>
    /// Weekday selector whose flags can be loaded from, and are reported back as, a
    /// Dictionary&lt;int,bool&gt; where key 0 is Monday and key 6 is Sunday, unlike
    /// System.DayOfWeek where Sunday is 0.
    /// </summary>
    public class RepeatOnTemplate : WoRecurringModel
    {
        public RepeatOnTemplate() : base(5, false)
        {
        }

        /// <summary>
        /// The map must hold every key from 0 to 6; a missing key makes the Dictionary indexer
        /// throw KeyNotFoundException. The flags are set through their setters, but RepeatOnChanged
        /// is still null while this runs, so loading raises no callback.
        /// </summary>
        public RepeatOnTemplate(Dictionary<int, bool> repeatOn) : base(5, false)
        {
            Monday = repeatOn[0];
            Tuesday = repeatOn[1];
            Wednesday = repeatOn[2];
            Thursday = repeatOn[3];
            Friday = repeatOn[4];
            Saturday = repeatOn[5];
            Sunday = repeatOn[6];

            repeatOn.DebugPrint("RepeatOn");
        }
        private Action<Dictionary<int,bool>> _repeatOnChanged;

        /// <summary>
        /// Receives the full seven-day map after a single flag changes; assigning the delegate that
        /// is already stored returns early without a notification.
        /// </summary>
        public Action<Dictionary<int,bool>> RepeatOnChanged
        {
            get => _repeatOnChanged;
            set
            {
                if (Equals(RepeatOnChanged, value))
                {
                    return;
                }

                _repeatOnChanged = value;
                OnPropertyChanged();
            }
        }

        private bool _sunday;
        public bool Sunday
        {
            get => _sunday;
            set
            {
                // The early return skips SetValue and every notification when the flag is
                // unchanged, so the owner is only called on a real toggle.
                if (_sunday == value)
                {
                    return;
                }

                SetValue(ref _sunday, value, nameof(Sunday), () =>
                {
                    // The map is rebuilt from all seven getters when the callback runs, so the
                    // owner always gets the whole selection rather than just the day that changed;
                    // with Monday and Friday stored as true it holds true at keys 0 and 4 and
                    // false elsewhere.
                    RepeatOnChanged?.Invoke(new Dictionary<int, bool>
                    {
                        {0,Monday},
                        {1,Tuesday},
                        {2,Wednesday},
                        {3,Thursday},
                        {4,Friday},
                        {5,Saturday},
                        {6,Sunday}
                    });
                });
                OnPropertyChanged();
            }
        }

        private bool _monday;
        public bool Monday
        {
            get => _monday;
            set
            {
                if (_monday == value)
                {
                    return;
                }

                // Monday is key 0 both in the constructor's input map and in the map sent to
                // RepeatOnChanged.
                SetValue(ref _monday, value, nameof(Monday), () =>
                {
                    RepeatOnChanged?.Invoke(new Dictionary<int, bool>
                    {
                        {0,Monday},
                        {1,Tuesday},
                        {2,Wednesday},
                        {3,Thursday},
                        {4,Friday},
                        {5,Saturday},
                        {6,Sunday}
                    });
                });
                OnPropertyChanged();
            }
        }

        private bool _tuesday;
        public bool Tuesday
        {
            get => _tuesday;
            set
            {
                if (_tuesday == value)
                {
                    return;
                }

                // Tuesday is key 1 in both maps.
                SetValue(ref _tuesday , value, nameof(Tuesday), () =>
                {
                    RepeatOnChanged?.Invoke(new Dictionary<int, bool>
                    {
                        {0,Monday},
                        {1,Tuesday},
                        {2,Wednesday},
                        {3,Thursday},
                        {4,Friday},
                        {5,Saturday},
                        {6,Sunday}
                    });
                });
                OnPropertyChanged();
            }
        }

        private bool _wednesday;
        public bool Wednesday
        {
            get => _wednesday;
            set
            {
                if (_wednesday == value)
                {
                    return;
                }

                // Wednesday is key 2 in both maps.
                SetValue(ref _wednesday, value, nameof(Wednesday), () =>
                {
                    RepeatOnChanged?.Invoke(new Dictionary<int, bool>
                    {
                        {0,Monday},
                        {1,Tuesday},
                        {2,Wednesday},
                        {3,Thursday},
                        {4,Friday},
                        {5,Saturday},
                        {6,Sunday}
                    });
                });
                OnPropertyChanged();
            }
        }

        private bool _thursday;
        public bool Thursday
        {
            get => _thursday;
            set
            {
                if (_thursday == value)
                {
                    return;
                }

                // Thursday is key 3 in both maps.
                SetValue(ref _thursday, value, nameof(Thursday), () =>
                {
                    RepeatOnChanged?.Invoke(new Dictionary<int, bool>
                    {
                        {0,Monday},
                        {1,Tuesday},
                        {2,Wednesday},
                        {3,Thursday},
                        {4,Friday},
                        {5,Saturday},
                        {6,Sunday}
                    });
                });
                OnPropertyChanged();
            }
        }

        private bool _friday;
        public bool Friday
        {
            get => _friday;
            set
            {
                if (_friday == value)
                {
                    return;
                }

                // Friday is key 4 in both maps.
                SetValue(ref _friday, value, nameof(Friday), () =>
                {
                    RepeatOnChanged?.Invoke(new Dictionary<int, bool>
                    {
                        {0,Monday},
                        {1,Tuesday},
                        {2,Wednesday},
                        {3,Thursday},
                        {4,Friday},
                        {5,Saturday},
                        {6,Sunday}
                    });
                });
                OnPropertyChanged();
            }
        }

        private bool _saturday;
        public bool Saturday
        {
            get => _saturday;
            set
            {
                if (_saturday == value)
                {
                    return;
                }

                // Saturday is key 5 in both maps.
                SetValue(ref _saturday, value, nameof(Saturday), () =>
                {
                    RepeatOnChanged?.Invoke(new Dictionary<int, bool>
                    {
                        {0,Monday},
                        {1,Tuesday},
                        {2,Wednesday},
                        {3,Thursday},
                        {4,Friday},
                        {5,Saturday},
                        {6,Sunday}
                    });
                });
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Exposes the inherited Text through a plain callback: the constructor subscribes to this
    /// object's own PropertyChanged and calls OnTextChanged with the current Text whenever a
    /// notification names Text.
    /// </summary>
    public class EndAfterOccurrence : WoRecurringModel
    {
        public EndAfterOccurrence() : base(6,true)
        {
            PropertyChanged += (s, e) =>
             {
                 if (e.PropertyName == nameof(Text))
                 {
                     // OnTextChanged is read when the notification arrives, so a callback assigned
                     // after construction still receives later edits; with none assigned the
                     // change is dropped.
                     OnTextChanged?.Invoke(Text);
                 }
             };
        }

        private Action<string> _textAction;

        public Action<string> OnTextChanged
        {
            get => _textAction;
            set
            {
                if (Equals(OnTextChanged, value))
                {
                    return;
                }

                _textAction = value;
                OnPropertyChanged();
            }
        }

    }


    /// <summary>
    /// Maps a zero-based picker position onto the inherited one-based Every count: index 0 means
    /// Every = 1 and index 2 means Every = 3.
    /// </summary>
    public class RepeatEveryQuaterlyTemplate : RepeatEveryTemplate
    {

        private int _selectedIndex;

        public RepeatEveryQuaterlyTemplate() : base(7)
        {
            // A null Every falls back to 1, so the picker shows index 0; Every = 3 selects index
            // 2.
            EveryValueCanged += value =>
            {
                SelectedIndex = (value ?? 1) - 1;
            };

            
        }

        public int SelectedIndex 
        {
            get => _selectedIndex;
            set 
            {
                // Besides skipping redundant work, this check ends the round trip: if setting
                // Every raises EveryValueCanged, the handler computes the same index and returns
                // here.
                if (_selectedIndex == value)
                {
                    return;
                }

                SetValue(ref _selectedIndex, value, nameof(SelectedIndex), ()=>
                {
                    // SelectedIndex 1 writes Every = 2, keeping the one-based count one above the
                    // index.
                    Every = SelectedIndex + 1;
                    Every.DebugPrint();
                });
                OnPropertyChanged();
            }
        }

    }
    
    /// <summary>
    /// Same two-way mapping between a zero-based SelectedIndex and the one-based Every as the
    /// quarterly template, with a different number passed to the base.
    /// </summary>
    public class RepeatEverySemiAnnuallyTemplate : RepeatEveryTemplate
    {
        private int _selectedIndex;

        public RepeatEverySemiAnnuallyTemplate() : base(8)
        {
            EveryValueCanged += value =>
            {
                // Every = 2 selects index 1; a null Every selects index 0.
                SelectedIndex = (value ?? 1) - 1;
            };
        }

        public int SelectedIndex 
        {
            get => _selectedIndex;
            set 
            {
                if (_selectedIndex == value)
                {
                    return;
                }

                // Writing Every from the stored index makes both sides agree, so if
                // EveryValueCanged fires, the handler finds the index unchanged and stops.
                SetValue(ref _selectedIndex, value, nameof(SelectedIndex), () =>
                {
                    Every = SelectedIndex + 1;
                    Every.DebugPrint();
                });
                OnPropertyChanged();
            }
        }

    }

    /// <summary>
    /// A row with no members beyond what WoRecurringModel provides.
    /// </summary>
    public class RepeatOnLabelTemplate : WoRecurringModel
    {
        public RepeatOnLabelTemplate() : base(9, false)
        {
        }
    }
}
