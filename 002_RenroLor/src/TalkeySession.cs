/*
 * Wraps an NCryptoki session for one slot and token. The session is opened on demand at the start
 * of each operation. Each call is retried up to MAX_REPEATS times, and checkSessionError
 * classifies every result: success, bad PIN (stop), restart (reopen and retry), or next attempt
 * after a short wait. Sign, Verify, Encrypt and Decrypt run an init phase and then a work phase,
 * each with its own retry loop and error list. Errors are logged together once five have piled up
 * in a phase.
 */
using System;
using System.Collections.Generic;
using Cryptware.NCryptoki;

namespace RenroLor
{
    public class TalkeySession
    {
        private Cryptware.NCryptoki.Session session;
        private Slot slot;
        private Token token;
        /// <summary>
        /// With the attempt*50 ms waits in checkSessionError, a phase waits at most
        /// 0+50+100+150+200+250 = 750 ms.
        /// </summary>
        private const int MAX_REPEATS = 6;
        /// <summary>
        /// Only stores references; no session is opened until the first operation.
        /// </summary>
        public TalkeySession(Slot slot, Token token)
        {
            this.slot = slot;
            this.token = token;
        }
        /// <summary>
        /// Keeps any open session; the new slot is used only on the next open.
        /// </summary>
        public void SetSlot(Slot slot)
        {
            this.slot = slot;
        }

        /// <summary>
        /// Each public operation starts here and returns its own failure value when no session can
        /// be had.
        /// </summary>
        private bool openningSessionNow()
        {
            if (this.session == null) OpeningSession();
            return this.session != null;
        }
        /// <summary>
        /// Same retry pattern as Login.
        /// </summary>
        public int InitPIN(byte[] pin)
        {
            if (!openningSessionNow()) return -1;

            int result = 0;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                result = session.InitPIN(pin);
                switch( checkSessionError(result, i, "Logout#111", ref lst) )
                {
                    case SessionResultTypes.OK: return 0;
                    case SessionResultTypes.BadPin: return result;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            return result;
        }

        /// <summary>
        /// After closing, the next operation opens a fresh session.
        /// </summary>
        public bool Close()
        {
            if (this.session == null) return false;
            session.Close();
            session = null;
            return true;
        }
        /// <summary>
        /// Reading this can itself open a session.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                if (!openningSessionNow()) return false;
                return session.IsLoggedIn;
            }
        }
        public CryptokiObjects Objects
        {
            get
            {
                if (!openningSessionNow()) return null;
                return session.Objects;
            }
        }
        /// <summary>
        /// Returns 0 on success and the device code at once for a bad PIN; otherwise it returns the
        /// last code. A restart request retries without waiting. If the reopen fails the session is
        /// null, which ends the loop.
        /// </summary>
        public int Login(int loginType, byte[] pin)
        {
            if (!openningSessionNow()) return -1;

            int result = 0;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                result = session.Login(loginType, pin);
                switch (checkSessionError(result, i, "Login#65", ref lst))
                {
                    case SessionResultTypes.OK: return 0;
                    case SessionResultTypes.BadPin: return result;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            return result;
        }
        /// <summary>
        /// Same retry pattern as Login.
        /// </summary>
        public int Logout()
        {
            if (!openningSessionNow()) return -1;

            int result = 0;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                result = session.Logout();
                switch (checkSessionError(result, i, "Logout#111", ref lst))
                {
                    case SessionResultTypes.OK: return 0;
                    case SessionResultTypes.BadPin:  return result;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            return result;
        }
        /// <summary>
        /// SignInit goes through the code-based retry. Sign gets six tries in which exceptions are
        /// recorded and waited on but never restart the session. Returns null for a null message, a
        /// bad PIN, a failed init or six failed tries.
        /// </summary>
        public byte[] Sign(Mechanism mech, Key key, byte[] msg)
        {
            if (!openningSessionNow()) return null;
            if (msg == null) return null;

            byte[] retValue = null;
            int error = 0;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                error = session.SignInit(mech, key);
                switch (checkSessionError(error, i, "Sign#179", ref lst))
                {
                    // Setting i to MAX_REPEATS ends the for loop after the switch's break.
                    case SessionResultTypes.OK:             i = MAX_REPEATS; break;
                    case SessionResultTypes.BadPin:         return null;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            if (error == 0)
            {
                lst = null;
                for (int i = 0; i < MAX_REPEATS; i++)
                {
                    try { retValue = session.Sign(msg); } catch (Exception ex) { checkSessionError(ex, i, "Sign#215", ref lst); }
                    if (retValue != null) return retValue;
                }
            }

            return retValue;
        }
        /// <summary>
        /// Returns -3 with no session, -2 for a bad PIN in either phase, and 0 when verified;
        /// otherwise the last code. Any nonzero Verify result, a rejected signature included, is
        /// retried up to six times before it is returned.
        /// </summary>
        public int Verify(Mechanism mech, Key key, byte[] data, byte[] signature)
        {
            if (!openningSessionNow()) return -3;

            int result = -1;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                result = session.VerifyInit(mech, key);
                switch (checkSessionError(result, i, "Verify#227", ref lst))
                {
                    case SessionResultTypes.OK:             i = MAX_REPEATS; break;
                    case SessionResultTypes.BadPin:         return -2;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            if (result == 0)
            {
                lst = null;
                for (int i = 0; i < MAX_REPEATS && session != null; i++)
                {
                    result = session.Verify(data, signature);
                    switch (checkSessionError(result, i, "Verify#255", ref lst))
                    {
                        case SessionResultTypes.OK:             return result;
                        case SessionResultTypes.BadPin:         return -2;
                        case SessionResultTypes.RestartSession: continue;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Not retried. A key that is not a SecretKey throws InvalidCastException at the cast.
        /// </summary>
        public SecretKey GenerateKey(Mechanism mech, CryptokiCollection coll)
        {
            SecretKey retValue = null;
            if (!openningSessionNow()) return retValue;

            retValue = (SecretKey)session.GenerateKey(mech, coll);

            return retValue;
        }
        /// <summary>
        /// Unlike Sign, an init that fails after all retries throws TalkeyException with the last
        /// code, though a bad PIN still returns null. The encrypt phase retries like Sign's.
        /// </summary>
        public byte[] Encrypt(Mechanism mech, Key key, byte[] msg)
        {
            if (!openningSessionNow()) return null;

            int error = -1;
            bool inited = false;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                error = session.EncryptInit(mech, key);
                switch (checkSessionError(error, i, "Encrypt#281", ref lst))
                {
                    case SessionResultTypes.OK: i = MAX_REPEATS; inited = true; break;
                    case SessionResultTypes.BadPin: return null;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            if (!inited)
            {
                throw new TalkeyException("EncryptInit error " + error.ToString(), null, true);
            }

            byte[] retValue = null;
            lst = null;
            for (int i = 0; i < MAX_REPEATS; i++)
            {
                try { retValue = session.Encrypt(msg); } catch (Exception ex) { checkSessionError(ex, i, "Encrypt#322", ref lst); }
                if (retValue != null) return retValue;
            }

            return retValue;
        }
        /// <summary>
        /// Same structure as Encrypt.
        /// </summary>
        public byte[] Decrypt(Mechanism mech, Key key, byte[] msg)
        {
            if (!openningSessionNow()) return null;

            int error = -1;
            bool inited = false;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                error = session.DecryptInit(mech, key);
                switch (checkSessionError(error, i, "Decrypt#347", ref lst))
                {
                    case SessionResultTypes.OK: i = MAX_REPEATS; inited = true; break;
                    case SessionResultTypes.BadPin: return null;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            if (!inited)
            {
                throw new TalkeyException("DecryptInit error " + error.ToString(), null, true);
            }

            byte[] retValue = null;
            lst = null;
            for (int i = 0; i < MAX_REPEATS; i++)
            {
                try { retValue = session.Decrypt(msg); } catch (Exception ex) { checkSessionError(ex, i, "Decrypt#369", ref lst); }
                if (retValue != null) return retValue;
            }

            return retValue;
        }

        private enum SessionResultTypes
        {
            OK,
            BadPin,
            RestartSession,
            NextAttempt
        }
        /// <summary>
        /// Collects the codes and exceptions of one phase so they can be logged as one entry.
        /// </summary>
        private class SessionListErrors : List<object>
        {
            /// <summary>
            /// Items that Lib.GetInt turns into something other than int.MinValue are written as
            /// error numbers, and the rest as exceptions.
            /// </summary>
            public string PublishErrorMessage(string code)
            {
                var strb = new System.Text.StringBuilder();
                ForEach(s=> 
                {
                    if (Lib.GetInt(s, int.MinValue) != int.MinValue)
                        strb.AppendFormat("Err #{0}, ", s);
                    else
                        strb.AppendFormat("Exc [{0}], ", s);
                });
                Log.Write(code, LogErrorLevel.CriticalError, strb.ToString());

                return strb.ToString();
            }
        }
        private void addError(ref SessionListErrors errors, int result)
        {
            if (errors == null) errors = new SessionListErrors();
            errors.Add(result);
        }
        private void addError(ref SessionListErrors errors, Exception ex)
        {
            if (errors == null) errors = new SessionListErrors();
            errors.Add(ex);
        }
        /// <summary>
        /// Code 0 and bad-PIN codes return at once without being recorded. Codes flagged by
        /// TokenHw.NeedRestartSession trigger CheckSession and a retry with no wait. Other codes
        /// log the whole list from the fifth error on and then sleep attempt*50 ms, for example 150
        /// ms on attempt 3.
        /// </summary>
        private SessionResultTypes checkSessionError(int res, int attempt, string errorCode, ref SessionListErrors errors)
        {
            const int MAX_WAIT_IN_MSEC = 50;
            if (res == 0) return SessionResultTypes.OK;
            if (Token.IsBadPin(res)) return SessionResultTypes.BadPin;

            // добавим ошибку в список ошибок по сессии
            addError(ref errors, res);
            // если библиотека сообщила о необходимости переоткрыть сессию, то перезапустим ее тут и вернем признак ошибки и нужно попробовать еще
            if (TokenHw.NeedRestartSession(res))
            {
                this.CheckSession();
                return SessionResultTypes.RestartSession;
            }
            // если число попыток 5 и более, то запишем ошибки в лог
            if (errors != null && errors.Count >= 5)
            {
                errors.PublishErrorMessage(errorCode);
            }
            // дадим системе поработать
            System.Threading.Thread.Sleep(attempt * MAX_WAIT_IN_MSEC);
            return SessionResultTypes.NextAttempt;
        }
        /// <summary>
        /// Never requests a restart; it only records, logs from the fifth error on, and waits.
        /// </summary>
        private SessionResultTypes checkSessionError(Exception ex, int attempt, string errorCode, ref SessionListErrors errors)
        {
            const int MAX_WAIT_IN_MSEC = 50;
            if (ex == null) return SessionResultTypes.OK;

            // добавим ошибку в список ошибок по сессии
            addError(ref errors, ex);
            // если число попыток 5 и более, то запишем ошибки в лог
            if (errors != null && errors.Count >= 5)
            {
                errors.PublishErrorMessage(errorCode);
            }
            // дадим системе поработать
            System.Threading.Thread.Sleep(attempt * MAX_WAIT_IN_MSEC);
            return SessionResultTypes.NextAttempt;
        }
        /// <summary>
        /// Logs in with the old PIN first and ignores that result, then retries SETPIN with Login's
        /// pattern.
        /// </summary>
        public int SetPin(int type, byte[] oldPin, byte[] newPin)
        {
            if (!openningSessionNow()) return -1;

            Login(type, oldPin);
            int result = 0;
            SessionListErrors lst = null;
            for (int i = 0; i < MAX_REPEATS && session != null; i++)
            {
                result = session.SetPIN(oldPin, newPin);
                switch (checkSessionError(result, i, "SetPin#65", ref lst))
                {
                    case SessionResultTypes.OK: return 0;
                    case SessionResultTypes.BadPin: return result;
                    case SessionResultTypes.RestartSession: continue;
                }
            }
            return result;
        }

        //============= TOKENS
        internal bool CheckSession(bool autoReopenSession = true)
        {
            // With no session there is nothing to probe, and no reopen is tried.
            if (this.session == null) return false;
            try
            {
                // Reading DeviceError serves only as a liveness probe. On any exception the
                // session is closed and, by default, reopened, but false is still returned.
                int err = this.session.Info.DeviceError;
            }
            catch (Exception)
            {
                Close();
                if(autoReopenSession)
                {
                    OpeningSession();
                }
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns false without trying when the slot or token is missing or the token is not
        /// connected. A live session is reused, and a dead one is closed by CheckSession(false) and
        /// replaced. Up to five attempts then open a serial read-write session on the slot's token.
        /// </summary>
        internal bool OpeningSession()
        {
            try
            {// открыть сессию
                if (this.slot == null || this.token == null || !this.token.IsConnected)
                {//возможно один из слотов был переподключен пользователем, тогда проверим хотя бы наличия ключей
                    return false;
                }
                if (session != null)
                {// пробуем пометить в isalive
                    if (this.CheckSession(false))
                    {
                        return true;
                    }
                }

                TalkeyExceptions listEx = new TalkeyExceptions();
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        this.session = slot.Token.OpenSession(OpenSessionFlags.CKF_SERIAL_SESSION | OpenSessionFlags.CKF_RW_SESSION);
                        if (this.session != null)
                        {
                            System.Threading.Thread.Sleep(100);
                            break;
                        }
                    }
                    catch (CryptokiException ex)
                    {
                        // Error code 224 marks the token disconnected and abandons the remaining
                        // attempts. Other errors are collected and retried after 200 ms.
                        if (ex.ErrorCode == 224)
                        {
                            if (token != null) token.setDisconnect();
                            return false;
                        }
                        else
                        {
                            listEx.Add(ex);
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                if (session == null && listEx.Count > 0)
                {
                    Log.Write("openingSession#759", LogErrorLevel.CriticalError, listEx.GetListedException());
                }
            }
            catch (Exception ex)
            {
                Log.Write("openingSession#765", LogErrorLevel.CriticalError, ex);
                return false;
            }

            return this.session != null;
        }

    }
}
