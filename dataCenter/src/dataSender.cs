/*
 * Sends game-server requests and tracks their replies without blocking the caller. Each public
 * request method formats a message as a short prefix, '|', then ';'-separated fields, and starts
 * two threads. An inner thread calls connection.send, and an outer polling thread checks the
 * captured reply every 50 ms, marks it failure or success by its leading characters, and stores
 * state and text on its own pendingRequest entry. Entries live in the shared pendingRequests list,
 * always under its lock; each is added before its polling thread starts, found again by thread
 * identity, and cancelled by command kind when overwriteCommand is set. login also stores user id
 * and session on the connection, and coding and encoding swap six delimiter characters for "$(n)"
 * tokens and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace dataCenter
{
    /// <summary>
    /// Owns one serverConnection and the list of pending requests. Every request method returns as
    /// soon as its polling thread is started; the outcome is left on the matching pendingRequest as
    /// state and result, and each entry carries handlers for the success and failure states.
    /// </summary>
    public class dataSender
    {

        /// <summary>
        /// Local tags for pendingRequest.commandId. In this class they are compared only to decide
        /// which entries overwriteCommand cancels; the message sent to the server carries its own
        /// string prefix, not this number. The reserved values are not used by any method here.
        /// </summary>
        enum commands : int
        {
            reserved1 = 1,
            login = 2,
            reserved3 = 3,
            getTopPlayers = 4,
            getUserData = 5,
            setUserData = 6,
            uploadPic = 7,
            getPicsCount = 8,
            getPic = 9,
            likePic = 10,
            changeInfo = 11,
            deletePic = 12,
            publicatePic = 13,
            depublicatePic = 14,
            getGalleryPic = 15,
            reserved16 = 16,
            reserved17 = 17,
            checkIfClanExists = 18,
            createClan = 19,
            joinClan = 20,
            quitClan = 21,
            getUserIdByName = 22,
            reserved23 = 23,
            reserved24 = 24,
            reserved25 = 25,
            reserved26 = 26,
            reserved27 = 27,
            reserved28 = 28,
            /// <summary>
            /// Tag used by admDltFrmGllr, so overwriting there cancels only entries of that call.
            /// </summary>
            forceQuitClan = 29,
            /// <summary>
            /// Tag used by admBnUsr.
            /// </summary>
            friendRequest = 30,
            deleteFriend = 31,
            reserved32 = 32,
            reserved33 = 33,
            getFriends = 34,
            getClanCreator = 35,
            checkIfFriend = 36,
            friendRequestAccept = 37,
            getClanRating = 38,
            getClanPlayers = 39,
            getTopClans = 40,
            userAddLike = 41,
            admDepublicatePic = 42,
            admBanUser = 43,
            /// <summary>
            /// Tag used by admSetUsrDt.
            /// </summary>
            admSetUserData = 44,
        }


        /// <summary>
        /// One pending request: its command id, its state (a requestState value), the reply text,
        /// and the handlers keyed by the state they belong to.
        /// </summary>
        public class pendingRequest
        {
            /// <summary>
            /// Holds a requestState value as int. The polling thread writes success (1) or failure
            /// (-1) once a reply is seen, without taking any lock; it never goes back to pending.
            /// </summary>
            public int state = 0;
            /// <summary>
            /// Pairs of (state value, action taking the reply text). The constructor always adds
            /// exactly two, keyed by success and failure, and none for pending, so the action to
            /// run is the one whose key equals the final state.
            /// </summary>
            public HashSet<KeyValuePair<int, Action<string>>> handlers = new HashSet<KeyValuePair<int, Action<string>>>();
            /// <summary>
            /// A commands value as int; only compared when overwriteCommand filters entries of the
            /// same kind.
            /// </summary>
            public int commandId = 0;
            /// <summary>
            /// Empty until the polling thread copies the reply in. For failures it holds the raw
            /// reply with its marker, e.g. "$3$;..."; for login successes only the first three
            /// fields.
            /// </summary>
            public string result = "";
            /// <summary>
            /// The dataSender whose pendingRequests list holds this entry; removeFromOwner locks
            /// that same list.
            /// </summary>
            dataSender owner;
            /// <summary>
            /// Uses the same lock as the request methods and findOwnEntry. List.Remove just returns
            /// false when the entry is already gone, e.g. after overwriteCommand removed it, so a
            /// second removal is harmless.
            /// </summary>
            void removeFromOwner()
            {
                lock (owner.pendingRequests) owner.pendingRequests.Remove(this);
            }
            /// <summary>
            /// Aborts only the outer polling thread; the inner thread that runs connection.send is
            /// not stored anywhere and keeps running until send returns. Any exception from Abort
            /// is swallowed, so Close never throws. It does not change state or remove the entry;
            /// the overwrite code removes it right after calling Close.
            /// </summary>
            public void Close()
            {
                try
                {
                    runningThread.Abort();
                }
                catch
                {

                }
            }
            /// <summary>
            /// The thread passed in is stored but not started here. Both callbacks may be null, in
            /// which case the matching handler only removes the entry.
            /// </summary>
            public pendingRequest(dataSender inOwner, int inCommandId, int inState, Action<string> inOnSuccess, Action<string> inOnError, Thread inRunningthread)
            {
                owner = inOwner;
                commandId = inCommandId;
                state = inState;

                runningThread = inRunningthread;

                // The success handler calls the user's success callback, if there is one, and
                // then drops this entry from the owner's list.
                handlers.Add(new KeyValuePair<int, Action<string>>((int)requestState.success, (resultStr) =>
                {
                    if (inOnSuccess != null)
                    {
                        inOnSuccess(resultStr);
                    }
                    // Runs only after the callback returns, so a callback that throws leaves this
                    // entry in the list.
                    removeFromOwner();
                }));
                // On failure the error callback runs first, and the entry is then removed, just
                // as on success.
                handlers.Add(new KeyValuePair<int, Action<string>>((int)requestState.failure, (resultStr) =>
                {
                    if (inOnError != null)
                    {
                        inOnError(resultStr);
                    }
                    // Same order as the success handler: a throwing onError also leaves the entry
                    // in place.
                    removeFromOwner();
                }));
            }
            /// <summary>
            /// The outer polling thread, kept so Close can abort it and the thread can find its entry.
            /// </summary>
            internal Thread runningThread;




        }
        /// <summary>
        /// Shared by every request. Because each request calls send from its own new thread,
        /// several sends can be in progress at the same time; login also writes userId and session
        /// here.
        /// </summary>
        serverConnection connection;
        //init
        /// <summary>
        /// Changed and searched only under its own lock, since the polling threads search it while
        /// the caller adds and removes entries.
        /// </summary>
        public List<pendingRequest> pendingRequests = new List<pendingRequest>();

        /// <summary>
        /// The entry created with the calling polling thread.
        /// </summary>
        pendingRequest findOwnEntry()
        {
            // First throws InvalidOperationException when no entry holds the current thread. No
            // call site catches it, so the polling thread would end there without recording
            // anything.
            lock (pendingRequests)
            {
                return pendingRequests.First(x => x.runningThread == Thread.CurrentThread);
            }
        }

        /// <summary>
        /// Ordered (delimiter, token) pairs; coding and encoding both walk them in this order.
        /// </summary>
        List<KeyValuePair<string, string>> pars = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Creates the connection from the given address and port, then fills pars. No request is
        /// sent here.
        /// </summary>
        public dataSender(string IPRaw, int portRaw)
        {
            connection = new serverConnection(IPRaw, portRaw);

            // The tokens use only '$', parentheses and digits, none of which is one of the six
            // delimiters. So replacing one delimiter never creates another, and the order of the
            // pairs does not change what coding produces.
            pars.Add(new KeyValuePair<string, string>("|", "$(1)"));
            pars.Add(new KeyValuePair<string, string>(",", "$(2)"));
            pars.Add(new KeyValuePair<string, string>(";", "$(3)"));
            pars.Add(new KeyValuePair<string, string>(":", "$(4)"));
            pars.Add(new KeyValuePair<string, string>("^", "$(5)"));
            pars.Add(new KeyValuePair<string, string>(".", "$(6)"));
        }
        /// <summary>
        /// Replaces every occurrence of each delimiter with its token. Example: "a|b.c" becomes
        /// "a$(1)b$(6)c". An empty string comes back empty, and null text throws
        /// NullReferenceException at the first Replace.
        /// </summary>
        public string coding(string text)
        {
            string result = text;
            foreach(var par in pars)
            {
                result = result.Replace(par.Key, par.Value);
            }
            return result;
        }
        /// <summary>
        /// Turns each token back into its delimiter, so "a$(1)b$(6)c" becomes "a|b.c". Text that
        /// already held a literal token such as "$(2)" before coding also comes back as ',' and so
        /// is not restored exactly.
        /// </summary>
        public string encoding(string text)
        {
            string result = text;
            foreach (var par in pars)
            {
                result = result.Replace(par.Value, par.Key);
            }
            return result;
        }
        /// <summary>
        /// State values for state, also the keys used in handlers; pending is the starting state
        /// given in every call.
        /// </summary>
        public enum requestState : int
        {
            /// <summary>
            /// Equal to the default of pendingRequest.state, so an entry that was never updated
            /// reads as pending.
            /// </summary>
            pending = 0,
            success = 1,
            failure = -1,
        }

        //API
        public void login(string ID, string username, string password, string version, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            // The polling thread is only created here. It is started at the end of the method,
            // after its entry is in the list.
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "eb1y0|ID;username;password;version". For example, login("7", "ann", "pw",
                // "1.0") sends "eb1y0|7;ann;pw;1.0". Fields go in as given, so this layout assumes
                // no value contains ';' or '|'.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("eb1y0|{0};{1};{2};{3}", ID, username, password, version)))).Start();
                // There is no timeout. If send never returns, this loop keeps polling every 50 ms
                // until the thread is aborted through Close.
                while (true)
                {

                    // null marks that no reply has arrived yet. The inner thread overwrites it
                    // with the reply, which is never null, so any reply text ends the wait.
                    if (result != null)
                    {
                        // Takes the entry created with this thread, so each reply lands on its
                        // own request even when several of one kind are pending.
                        var task = findOwnEntry();

                        // A reply counts as failure only if it is empty, starts with "$3$;" or
                        // "$0$;", or starts with "$5$" (no ';' needed there). So "$5$" alone
                        // fails, while "$3$" without ';', or any other reply, counts as success.
                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                            // Needs at least four ';'-separated fields. For "a;b;c;d", userId
                            // becomes "a", session "d", and result "a;b;c", so the session is kept
                            // off the text the caller sees. With fewer than four fields,
                            // Split(';')[3] throws and the thread ends before state or result are
                            // stored.
                            connection.userId = result.Split(';')[0];
                            connection.session = result.Split(';')[3];
                            result = result.Split(';')[0] + ";" + result.Split(';')[1] + ";" + result.Split(';')[2];
                        }
                        // Written after state, so for a short moment state can already read
                        // success or failure while result is still empty.
                        task.result = result;
                        break;
                    }
                    // A reply is noticed up to about 50 ms after send returns.
                    Thread.Sleep(50);
                }
            }));
            // Cancelled entries get no callback; their handlers are simply dropped with the entry,
            // and only entries tagged login are touched.
            if (overwriteCommand)
            {
                // Iterates over a ToList copy because the ForEach removes from pendingRequests, and a
                // List cannot be changed while it is being enumerated. Each removed entry also has
                // its polling thread aborted.
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.login) { x.Close(); pendingRequests.Remove(x); } });
            }
            // The entry must be in the list before the thread starts, since the polling thread
            // finds its entry by its own thread and First throws when none is present. It
            // starts in the pending state.
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.login, (int)requestState.pending, onSuccess, onError, thread));
            // The method returns right after this and never waits for the reply.
            thread.Start();
        }
        //API
        public void getTopPlayers(int maxResults, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            // Same two-thread shape as login, but on success the reply is stored unchanged and the
            // connection is not touched.
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // maxResults is sent as decimal text, e.g. getTopPlayers(10) sends "57n1t|10".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("57n1t|{0}", maxResults.ToString())))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        // Uses the same failure markers as login, so a success here only means the
                        // reply did not start with one of them.
                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                // Only getTopPlayers entries are cancelled; pending entries of other commands stay
                // as they are.
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getTopPlayers) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getTopPlayers, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getUserData(string userID, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "8xl4i|" followed by userID. string.Format writes a null argument as empty
                // text, so a null userID sends "8xl4i|".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("8xl4i|{0}", userID)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        // The reply text is kept whole, with any failure marker, so a failure
                        // handler receives for example "$0$;..." exactly as it arrived.
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getUserData) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getUserData, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void setUserData(int diamondsDelta, int likesDelta, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Both deltas are formatted with int.ToString, which uses the current culture;
                // setUserData(3, 1) sends "788sw|3;1".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("788sw|{0};{1}", diamondsDelta.ToString(), likesDelta.ToString())))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                // When overwriteCommand is false, several setUserData requests can be pending at
                // once; each still finds its own entry by its thread.
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.setUserData) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.setUserData, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void uploadPic(string convertedBytes, string PicTheme, string picData, string picDate, int picLikes, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // The message order differs from the parameter order: convertedBytes goes last.
                // uploadPic("B", "T", "D", "X", 5) sends "c059o|T;D;X;5;B".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("c059o|{0};{1};{2};{3};{4}", PicTheme, picData, picDate, picLikes.ToString(), convertedBytes)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        // Leaving the loop ends the polling thread; the entry stays in the list
                        // until one of its handlers removes it.
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.uploadPic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.uploadPic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getPicsCount(string userID, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "05c9o|" followed by userID, e.g. "05c9o|42".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("05c9o|{0}", userID)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getPicsCount) { x.Close(); pendingRequests.Remove(x); } });
            }
            // Added before thread.Start, because findOwnEntry in the polling thread needs this
            // entry to be present.
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getPicsCount, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getPic(string userID, int numDelta, bool byPOP, string picID, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // byPOP becomes the text "true" or "false". getPic("42", 1, true, "p9") sends
                // "99x4y|42;1;true;p9".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("99x4y|{0};{1};{2};{3}", userID, numDelta.ToString(), byPOP ? "true" : "false", picID)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getPic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getPic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }

        //API
        public void likePic(string ownerID, string picID, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends the owner id and the picture id in that order, e.g. likePic("42", "p9")
                // sends "x99ym|42;p9".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("x99ym|{0};{1}", ownerID, picID)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                // Close aborts each cancelled polling thread. Its inner send thread keeps running,
                // but its reply only goes to a local that nothing reads any more.
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.likePic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.likePic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        /// <summary>
        /// Sent as its integer value by changeInfo; the values start at 1, so none of them collides
        /// with the default 0.
        /// </summary>
        public enum paramsFlags : int
        {
            login = 1,
            password = 2,
            displayName = 3,
            userInfo = 4,
        }
        //API
        public void changeInfo(paramsFlags paramFlag, string paramValue, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // The flag goes first as its number: changeInfo(paramsFlags.displayName, "Bob")
                // sends "x12yg|3;Bob".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("x12yg|{0};{1}", ((int)paramFlag).ToString(), paramValue)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.changeInfo) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.changeInfo, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
       
        //API
        public void deletePic(string picID, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "g19ag|" followed by picID, e.g. "g19ag|p9".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("g19ag|{0}", picID)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    // While waiting, each call keeps two threads alive: this one sleeping and the
                    // inner one blocked in send.
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.deletePic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.deletePic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void publicatePic(string picID, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "n39ga|" followed by picID, e.g. "n39ga|p9".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("n39ga|{0}", picID)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.publicatePic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.publicatePic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void depublicatePic(string picID, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "l2uyt|" followed by picID, e.g. "l2uyt|p9".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("l2uyt|{0}", picID)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.depublicatePic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.depublicatePic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }


        //API
        public void getGalleryPic(int delta, bool byPOP, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // delta as decimal text and byPOP as "true"/"false": getGalleryPic(2, false) sends
                // "iuq14|2;false".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("iuq14|{0};{1}", delta.ToString(), byPOP ? "true" : "false")))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getGalleryPic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getGalleryPic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }

        //API
        public void checkIfClanExists(string clanName, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "ygq12|" followed by clanName. Whatever the answer is arrives as reply
                // text; success only means the reply had no failure marker.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("ygq12|{0}", clanName)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.checkIfClanExists) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.checkIfClanExists, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void createClan(string clanName, string clanSecretKey, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends the name, then the key: createClan("c", "k") sends "ywe22|c;k".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("ywe22|{0};{1}", clanName, clanSecretKey)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.createClan) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.createClan, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void joinClan(string clanName, string clanSecretKey, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Same field layout as createClan with its own prefix: joinClan("c", "k") sends
                // "vve28|c;k".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("vve28|{0};{1}", clanName, clanSecretKey)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.joinClan) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.joinClan, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void quitClan(string clanName, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "pow94|" followed by clanName.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("pow94|{0}", clanName)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.quitClan) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.quitClan, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getUserIdByName(string userDisplayName, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "jjaw2|" followed by userDisplayName.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("jjaw2|{0}", userDisplayName)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getUserIdByName) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getUserIdByName, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void forceQuitClan(string userId, string clanName, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // userId comes first, then clanName: forceQuitClan("42", "c") sends "iipot|42;c".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("iipot|{0};{1}", userId, clanName)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.forceQuitClan) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.forceQuitClan, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void friendRequest(string friendUserId, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "cxcqm|" followed by friendUserId.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("cxcqm|{0}", friendUserId)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.friendRequest) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.friendRequest, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void deleteFriend(string friendUserId, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "tttrz|" followed by friendUserId.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("tttrz|{0}", friendUserId)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.deleteFriend) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.deleteFriend, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getFriends(string userId, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "hhgap|" followed by userId.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("hhgap|{0}", userId)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getFriends) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getFriends, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getClanCreator(string clanName, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "bbnre|" followed by clanName.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("bbnre|{0}", clanName)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getClanCreator) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getClanCreator, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }

        //API
        public void checkIfFriend(string userIdToCheck, string userIdWhereCheck, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // userIdToCheck goes first, then userIdWhereCheck: checkIfFriend("1", "2") sends
                // "jjhqr|1;2".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("jjhqr|{0};{1}", userIdToCheck, userIdWhereCheck)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.checkIfFriend) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.checkIfFriend, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void friendRequestAccept(string userIdWhoCall, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "vbbew|" followed by userIdWhoCall.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("vbbew|{0}", userIdWhoCall)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.friendRequestAccept) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.friendRequestAccept, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }

        //API
        public void getClanRating(string clanName, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends "jjhgq|" followed by clanName.
                new Thread(new ThreadStart(() => result = connection.send(string.Format("jjhgq|{0}", clanName)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getClanRating) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getClanRating, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getClanPlayers(string clanName, bool getPlayersNames, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // getPlayersNames becomes "true" or "false": getClanPlayers("c", true) sends
                // "ghfdp|c;true".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("ghfdp|{0};{1}", clanName, getPlayersNames?"true":"false")))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getClanPlayers) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getClanPlayers, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void getTopClans(int maxResults, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // maxResults as decimal text: getTopClans(5) sends "gggdd|5".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("gggdd|{0}", maxResults.ToString())))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.getTopClans) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.getTopClans, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        
        //API
        public void userAddLike(string userId, bool LikeOrDislike, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // LikeOrDislike becomes "+1" when true and "-1" when false: userAddLike("42",
                // false) sends "ghtaa|42;-1".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("ghtaa|{0};{1}", userId, LikeOrDislike?"+1":"-1")))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.userAddLike) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.userAddLike, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void admDltFrmGllr(string userId, string PicId, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // Sends userId then PicId: admDltFrmGllr("42", "p9") sends "bbgtq|42;p9".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("bbgtq|{0};{1}", userId, PicId)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                // Entries of this call are tagged admDepublicatePic, so that is the kind cancelled
                // here.
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.admDepublicatePic) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.admDepublicatePic, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }
        //API
        public void admBnUsr(string userId, bool bnSt, int bnDs, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // bnSt becomes "1" or "0" and bnDs decimal text: admBnUsr("42", true, 3) sends
                // "jjkre|42;1;3".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("jjkre|{0};{1};{2}", userId, (bnSt)?"1":"0", bnDs.ToString())))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                // Cancels only entries tagged admBanUser, which only admBnUsr creates.
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.admBanUser) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.admBanUser, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }

        /// <summary>
        /// Pending entries for this call are tracked under commands.admSetUserData, so overwriting
        /// cancels only pending requests of this call.
        /// </summary>
        public void admSetUsrDt(string userId, Action<string> onSuccess = null, Action<string> onError = null, bool overwriteCommand = false)
        {
            var thread = new Thread(new ThreadStart(() => {
                string result = null;
                // The message ends with ';' after the id, so admSetUsrDt("42") sends "hhgzq|42;".
                new Thread(new ThreadStart(() => result = connection.send(string.Format("hhgzq|{0};", userId)))).Start();
                while (true)
                {

                    if (result != null)
                    {
                        var task = findOwnEntry();

                        if (result.StartsWith("$3$;") || result.StartsWith("$0$;") || result.StartsWith("$5$") || result == "")
                        {
                            task.state = (int)requestState.failure;
                        }
                        else
                        {
                            task.state = (int)requestState.success;
                        }
                        task.result = result;
                        break;
                    }
                    Thread.Sleep(50);
                }
            }));
            if (overwriteCommand)
            {
                lock (pendingRequests) pendingRequests.ToList().ForEach(x => { if (x.commandId == (int)commands.admSetUserData) { x.Close(); pendingRequests.Remove(x); } });
            }
            lock (pendingRequests) pendingRequests.Add(new pendingRequest(this, (int)commands.admSetUserData, (int)requestState.pending, onSuccess, onError, thread));
            thread.Start();
        }

    }
}
