/*
 * Writes labelled entries to the Windows event log under the source "Slider_AI". LogError and
 * LogEvent both build a five-string entry through GenerateLogMessage, pick an entry type with
 * GetEventType, and hand both to WriteToEventLog. Failures while writing are swallowed, so logging
 * never throws back to the caller.
 */
using System;
using System.Diagnostics;

namespace SliderEventLog
{
    public class Logger
    {
        private const string LogName = "Slider_AI";

        public static void LogError(Exception exception, string message = null)
        {
            // The stack trace goes in as additionalInfo. A non-empty exception message fills
            // error, which makes the entry an Error.
            LogEvent(message ?? "", false, false, exception.Message, exception.StackTrace);
        }

        public static void LogEvent(string message, bool success, bool isUser, string error = "", string additionalInfo = "")
        {
            try
            {
                // A new label array is built on every call because GenerateLogMessage appends to
                // it in place. Slots 0 to 4 hold source, message, result, error and extra info.
                string[] log = GenerateLogMessage(
                    new[] { "Источник: ", "Сообщение: ", "Результат: ", "Ошибка: ", "Дополнительная информация: " },
                    message, success, isUser, error, additionalInfo);

                EventLogEntryType eventType = GetEventType(success, !string.IsNullOrEmpty(additionalInfo), !string.IsNullOrEmpty(error));

                WriteToEventLog(log, eventType);
            }
            catch
            {
                // Игнорируем все ошибки
            }
        }

        private static string[] GenerateLogMessage(
            string[] log, string message, bool success, bool isUser, string error, string additionalInfo)
        {
            string source = isUser ? "Пользователь" : "Система";

            log[0] += source;
            log[1] += message;

            // When an error is present, the result slot keeps only its bare label.
            if (!string.IsNullOrEmpty(error))
            {
                log[3] += error;
            }
            else
            {
                log[2] += success ? " Успех" : " Ошибка";
            }

            if (!string.IsNullOrEmpty(additionalInfo))
            {
                log[4] += additionalInfo;
            }

            // Only the error and extra-info slots are truncated. Each starts with a label, so
            // neither is null here.
            log[3] = TruncateIfNeeded(log[3]);
            log[4] = TruncateIfNeeded(log[4]);

            return log;
        }

        private static EventLogEntryType GetEventType(bool success, bool hasInfo, bool hasError)
        {
            // An error always gives Error. A failure with extra info but no error gives Warning.
            // Everything else is Information.
            if (hasError)
            {
                return EventLogEntryType.Error;
            }
            if (!success && hasInfo)
            {
                return EventLogEntryType.Warning;
            }
            return EventLogEntryType.Information;
        }

        private static void WriteToEventLog(string[] log, EventLogEntryType eventType)
        {
            try
            {
                // Event id and category are both 0, and the five strings become the event's
                // replacement strings.
                EventLog.WriteEvent(LogName, new EventInstance(0, 0, eventType), log);
            }
            catch
            {
                // Игнорируем все ошибки
            }
            finally
            {
                GC.Collect();
            }
        }

        private static string TruncateIfNeeded(string message)
        {
            // A 40000-character string keeps its first 32751 characters plus the 15-character
            // suffix, giving 32766, which is below short.MaxValue.
            if (message.Length >= short.MaxValue)
            {
                string suffix = "... (truncated)";
                message = message.Substring(0, short.MaxValue - 1 - suffix.Length) + suffix;
            }
            return message;
        }
    }
}
