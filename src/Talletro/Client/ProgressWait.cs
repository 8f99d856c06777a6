/*
 * Holds a wait message and a busy flag for a progress indicator. The ShowMessage overloads look up
 * text in Messages.Default by one key or several joined by a delimiter, and two of them fill
 * placeholders from parameters. When the lookup is empty or blank, they fall back to the built-in
 * default message. ShowStaticMessage instead picks from translations passed in, based on the
 * current culture. Each show method sets IsBusy to true, and Hide clears it without touching
 * Message.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Windows;
using VagabondK;
using Talletro.Shared.Extensions;
using Talletro.Shared;

namespace Talletro.Client
{
    /// <summary>
    /// 처리 프로세스 진행 정보
    /// </summary>
    [ServiceDescription]
    public class ProgressWait : NotifyPropertyChangeObject
    {
        private const string _DefaultMessage = "잠시만 기다려 주세요...";
        /// <summary>
        /// Returns the message unchanged when it is empty, when there are no parameters, or when
        /// string.Format throws. For example, "{1}" with a single parameter raises FormatException,
        /// and the raw "{1}" is shown.
        /// </summary>
        private static string Format(string message, object[] parameters)
        {
            var text = message;

            if (!string.IsNullOrEmpty(text) && parameters is not null && parameters.Length > 0)
            {
                try
                {
                    text = string.Format(text, [.. parameters]);
                }
                catch { }
            }
            return text;
        }

        /// <summary>
        /// 진행됨 여부
        /// </summary>
        public bool IsBusy { get => Get(false); set => Set(value); }

        /// <summary>
        /// 대기 메시지
        /// </summary>
        public string Message { get => Get(_DefaultMessage); private set => Set(value); }

        /// <summary>
        /// 메시지 표시
        /// </summary>
        public void ShowMessage(string query = "PleaseWait", string delimiter = "\r\n")
        {
            // A missing Messages.Default gives an empty string, which falls through to the default
            // message below.
            var subject = Messages.Default?.GetMessage(query, delimiter) ?? string.Empty;
            if (string.IsNullOrWhiteSpace(subject))
                subject = _DefaultMessage;

            Message = subject;
            IsBusy = true;
        }
        /// <summary>
        /// 메시지 표시
        /// </summary>
        public void ShowMessage(string query, object[] parameters, string delimiter = "\r\n")
        {
            var subject = Messages.Default?.GetMessage(query, delimiter) ?? string.Empty;

            // The default message is never formatted, so parameters are ignored when the lookup
            // fails.
            if (string.IsNullOrWhiteSpace(subject))
                subject = _DefaultMessage;
            else
                subject = Format(subject, parameters);

            Message = subject;
            IsBusy = true;
        }
        /// <summary>
        /// 메시지 표시
        /// </summary>
        public void ShowMessage(IEnumerable<string> keys, string delimiter = "\r\n")
        {
            var subject = Messages.Default?.GetMessage(keys, delimiter) ?? string.Empty;

            if (string.IsNullOrWhiteSpace(subject))
                subject = _DefaultMessage;

            Message = subject;
            IsBusy = true;
        }
        /// <summary>
        /// 메시지 표시
        /// </summary>
        public void ShowMessage(IEnumerable<string> keys, object[] parameters, string delimiter = "\r\n")
        {
            var subject = Messages.Default?.GetMessage(keys, delimiter) ?? string.Empty;

            if (string.IsNullOrWhiteSpace(subject))
                subject = _DefaultMessage;
            else
                subject = Format(subject, parameters);

            Message = subject;
            IsBusy = true;
        }
        /// <summary>
        /// 정적 메시지 표시
        /// </summary>
        public void ShowStaticMessage(string defaultMessage, string? ko = null, string? en = null, string? zh = null, string? ja = null, string? de = null, string? fr = null)
        {
            string? subject = null;

            // Only the language part of the culture counts, so "ko-KR" matches "ko". When a
            // matching translation is null, or the language is not one of the six listed (for
            // example "es"), defaultMessage is used.
            switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
            {
                case "ko":
                    subject = ko ?? defaultMessage;
                    break;
                case "en":
                    subject = en ?? defaultMessage;
                    break;
                case "zh":
                    subject = zh ?? defaultMessage;
                    break;
                case "ja":
                    subject = ja ?? defaultMessage;
                    break;
                case "de":
                    subject = de ?? defaultMessage;
                    break;
                case "fr":
                    subject = fr ?? defaultMessage;
                    break;
                default:
                    subject = defaultMessage;
                    break;
            }
            Message = subject;
            IsBusy = true;
        }

        /// <summary>
        /// 숨기기
        /// </summary>
        public void Hide()
        {
            // Message keeps its last text, and the next show call overwrites it.
            IsBusy = false;
        }
    }
}
