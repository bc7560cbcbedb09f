using System;
using System.Security.Cryptography;
using System.Threading;
using Awesome.Iiko.SailPlayClients.Enums;
using SailPlayPlugin.App.Extensions;
using Serilog;

namespace SailPlayPlugin.App.Helpers
{
    /// <summary>
    /// Sends a guest a confirmation code by SMS, checks the code the guest types in
    /// and counts down the delay before another code may be sent.
    /// </summary>
    public sealed class SailPlaySmsHelper : IDisposable
    {
        private const int ResendDelaySeconds = 60;

        private readonly object _sync = new object();
        private readonly Action<int> _onSecondsLeft;

        private string _code;
        private Timer _timer;
        private int _countId;
        private int _secondsLeft;

        /// <param name="onSecondsLeft">Receives the seconds left before a code may be sent again, once a second down to 0.</param>
        public SailPlaySmsHelper(Action<int> onSecondsLeft)
        {
            _onSecondsLeft = onSecondsLeft;
        }

        /// <summary>
        /// Sends a new 4-digit code to the phone and starts the resend count.
        /// Answers the code, or null (and shows the error) when the SMS could not be sent.
        /// </summary>
        public string SendAndGetSmsCode(string phone)
        {
            var code = CreateCode();
            string error;

            try
            {
                var response = PluginContext.SenderClient.SendSms(
                    phone, string.Format("string_sms_code_text".GetCultureString(), code));
                var data = response.Data;

                if (data != null && data.Status == ResponceStatus.Ok)
                {
                    lock (_sync)
                    {
                        StopCount();
                        _code = code;
                        _secondsLeft = ResendDelaySeconds;
                        _timer = new Timer(OnTick, _countId, TimeSpan.Zero, TimeSpan.FromSeconds(1));
                    }

                    return code;
                }

                error = data != null ? data.Message : response.ErrorMessage;
                Log.Error("The SMS code was not sent to {Phone}: {ErrorMessage}", phone, error);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to send the SMS code to {Phone}: {ErrorMessage}", phone, exception.Message);
                error = exception.Message;
            }

            lock (_sync)
            {
                // The last code asked for never reached the guest.
                _code = null;
            }

            PluginContext.Operations.AddErrorMessage(string.Format("string_failed_to_send_sms".GetCultureString(), error));

            return null;
        }

        /// <summary>
        /// Whether the code is the last one sent (false when no code was sent).
        /// </summary>
        public bool SmsCodeCheck(string code)
        {
            lock (_sync)
            {
                return _code != null && string.Equals(_code, code, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Stops the resend count.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                StopCount();
            }
        }

        private void OnTick(object countId)
        {
            int secondsLeft;

            lock (_sync)
            {
                // A tick of a count that was stopped meanwhile.
                if ((int)countId != _countId)
                {
                    return;
                }

                secondsLeft = _secondsLeft;

                if (secondsLeft > 0)
                {
                    _secondsLeft--;
                }
                else
                {
                    StopCount();
                }
            }

            _onSecondsLeft?.Invoke(secondsLeft);
        }

        // Must be called under _sync.
        private void StopCount()
        {
            _countId++;
            _timer?.Dispose();
            _timer = null;
        }

        private static string CreateCode()
        {
            var bytes = new byte[4];

            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return (BitConverter.ToUInt32(bytes, 0) % 10000).ToString("D4");
        }
    }
}
