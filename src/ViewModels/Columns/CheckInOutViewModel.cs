/*
 * Holds one day's check-in and check-out state and a clock string that ticks every second. When
 * CheckInTime or CheckOutTime changes while IsUpdate is true, the setter formats the time as "h:mm
 * tt" and publishes a two-item list [start, finish] over MessagingCenter. It sends "create time
 * sheet" when TodayTimeSheetRecord is null and "update time sheet" otherwise, taking the other end
 * from that record. Setting LocationId sends "update check in" under the same flag, and only when
 * both ids are non-zero. With IsUpdate false, all three setters just store the value and notify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Timers;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services;
using QuataTix.Services.Auth;
using Xamarin.Forms;

namespace QuataTix.ViewModels.Columns
{
    public class CheckInOutViewModel: BindableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Written by TimerElapsed once StartTimer runs; it holds the placeholder from its field
        /// initializer until the first tick.
        /// </summary>
        public string CurrentTime
        {
            get => currentTime;
            set
            {
                currentTime = value;
                OnPropertyChanged(nameof(CurrentTime));
            }
        }

        public TimeSheetListModel TodayTimeSheetRecord
        {
            get => todayTimeSheetRecord;

            set
            {
                todayTimeSheetRecord = value;
                OnPropertyChanged(nameof(TodayTimeSheetRecord));
            }
        }

        /// <summary>
        /// Assigning the same TimeSpan again does nothing at all, so no message is sent for it.
        /// </summary>
        public TimeSpan CheckInTime
        {
            get => checkInTime;

            set
            {
                if(checkInTime != value)
                {
                    checkInTime = value;
                    OnPropertyChanged(nameof(CheckInTime));

                    if(IsUpdate)
                    {
                        if(TodayTimeSheetRecord == null)
                        {
                            // Putting the span's ticks on day one of year one lets it be formatted
                            // as a clock time, e.g. 9 hours 5 minutes gives "9:05 AM" and 25 hours
                            // gives "1:00 AM", since only the time part is printed.
                            var converted_time = new DateTime(value.Ticks);
                            string time_in = converted_time.ToString("h:mm tt");
                            // The list order is [time in, time out]; the empty string marks the
                            // end that has no value yet.
                            var time_list = new List<string>() { time_in, "" };
                            MessagingCenter.Send(this, "create time sheet", time_list);
                        }
                        else
                        {
                            var converted_time = new DateTime(value.Ticks);
                            string time_in = converted_time.ToString("h:mm tt");
                            // Carries the record's existing finish time so the update message has
                            // both ends.
                            var time_list = new List<string>() { time_in, TodayTimeSheetRecord.TimeFinished };
                            MessagingCenter.Send(this, "update time sheet", time_list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors CheckInTime, with the new value going into the second slot of the list.
        /// </summary>
        public TimeSpan CheckOutTime
        {
            get => checkOutTime;

            set
            {
                if(checkOutTime != value)
                {
                    checkOutTime = value;
                    OnPropertyChanged(nameof(CheckOutTime));

                    if(IsUpdate)
                    {
                        if(TodayTimeSheetRecord == null)
                        {
                            var converted_time = new DateTime(value.Ticks);
                            string time_out = converted_time.ToString("h:mm tt");
                            // A check-out with no record yet leaves the start slot empty.
                            var time_list = new List<string>() { "", time_out };
                            MessagingCenter.Send(this, "create time sheet", time_list);
                        }
                        else
                        {
                            var converted_time = new DateTime(value.Ticks);
                            string time_out = converted_time.ToString("h:mm tt");
                            // Keeps the record's start time alongside the new finish time.
                            var time_list = new List<string>() {TodayTimeSheetRecord.TimeStarted, time_out };
                            MessagingCenter.Send(this, "update time sheet", time_list);
                        }
                    }
                }
            }
        }

        public int CheckInId
        {
            get => checkInId;

            set
            {
                checkInId = value;
                OnPropertyChanged(nameof(CheckInId));
            }
        }

        /// <summary>
        /// Unlike the time setters, there is no equality check here, so assigning the same id sends
        /// the message again.
        /// </summary>
        public int LocationId
        {
            get => locationId;

            set
            {
                locationId = value;
                OnPropertyChanged(nameof(LocationId));

                if (IsUpdate)
                {
                    // Zero counts as unset for both ids, so no message goes out before a check-in
                    // exists and a location is chosen.
                    if(CheckInId != 0 && value != 0)
                    {
                        MessagingCenter.Send(this, "update check in");
                    }
                }
            }
        }

        public int AddDaysCount
        {
            get => addDaysCount;

            set
            {
                addDaysCount = value;
                OnPropertyChanged(nameof(AddDaysCount));
            }
        }

        public bool IsToday
        {
            get => isToday;

            set
            {
                isToday = value;
                OnPropertyChanged(nameof(IsToday));
            }
        }

        /// <summary>
        /// Defaults to true (see its field), so every change to a time or location is published
        /// unless a caller clears it first.
        /// </summary>
        public bool IsUpdate
        {
            get => isUpdate;

            set
            {
                isUpdate = value;
                OnPropertyChanged(nameof(IsUpdate));
            }
        }

        private string currentTime = "00:00:00 AM";
        private TimeSheetListModel todayTimeSheetRecord;
        private TimeSpan checkInTime;
        private TimeSpan checkOutTime;
        private bool isToday = true;
        private bool isUpdate = true;
        private int checkInId;
        private int locationId;
        private int addDaysCount;


        public CheckInOutViewModel()
        {
        }

        /// <summary>
        /// The timer is held only in a local, so this class keeps no handle to stop it; each call
        /// starts another one-second timer writing CurrentTime.
        /// </summary>
        public void StartTimer()
        {
            Timer t = new Timer(1000);
            t.Elapsed += TimerElapsed;
            t.AutoReset = true;
            t.Start();
        }

        /// <summary>
        /// System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
        /// thread, so this property change is raised off the UI thread.
        /// </summary>
        void TimerElapsed(Object source, ElapsedEventArgs e)
        {
            // For example, a SignalTime of 14:03:07 becomes "2:03:07 PM".
            CurrentTime = e.SignalTime.ToString("h:mm:ss tt");
        }
        
    }
}
