/*
 * Runs a chain of checks and adds a fixed weight to a running score for each check that trips. The
 * types and members come from reflection, with their names taken from Validation.DecodeString
 * under key 11. Every weight is above 1, so one tripped check is enough to make the result score >
 * 1 true. The checks run in this order: a split property string, an expected-state test, a
 * comma-separated tag list, a lookup for each name from Validation.GetNames, and a walk over
 * listed entries whose items are parsed and tested against a time window. An exception not handled
 * inside stops the remaining checks and falls through to that final comparison.
 */
using Android.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GardaVia.SoS.Runtime {
    [Preserve]
    public class XRFinder {
        /// <summary>
        /// XRFind searches the device for signs of root access or root-hiding tools.
        /// </summary>
        /// <returns>true when any of the checks found such a sign</returns>
        public static Boolean XRFind() {
            // Every DecodeString call shares this key, so changing it changes every decoded type,
            // member and argument below.
            int key = 11;
            // The weights are 1.25, 1.03125, 1.015625, 1.0078125, 1.125, 1.5 and 1.0625, and each
            // one alone passes the threshold. For example, 0 + 1.0078125 = 1.0078125, and
            // 1.0078125 > 1 is true.
            Double score = 0d;
            // Whatever the score reached before an exception is kept. If the tag check adds
            // 1.015625 and a later reflection step throws, the method still returns true.
            try {
                Type propertySource = Type.GetType(Validation.DecodeString("G", "", key));
                // propertyGetter is null when the type is not found, and it is passed on to
                // InvokeVerified without a further check.
                MethodInfo propertyGetter = propertySource != null
                    ? propertySource.GetMethod(Validation.DecodeString("Z", "", key), new Type[]{typeof(String)})
                    : null;
                // The returned string is split on ':' and the pieces are handed to
                // CheckReflectedMethods.
                String[] parts = SignatureVerifier.InvokeVerified<String>(propertyGetter, new object[]{Validation.DecodeString("G", "た⍡っ\u2E65", key)}).Split(':');
                if (Validation.CheckReflectedMethods(parts)) {
                    score += 1.25;
                }

                if (!Validation.HasExpectedState()) {
                    score += 1.03125;
                }

                // Each link in this chain is dereferenced directly. A null at any point throws
                // NullReferenceException, which the outer catch absorbs, and all later checks are
                // skipped.
                String tags = Type.GetType(Validation.DecodeString("C", "", key)).GetProperty(Validation.DecodeString("K", "㑟ͣ͡ᕥ", key), BindingFlags.Static | BindingFlags.Public).GetValue(null) as String;
                if (!Validation.AllValid(tags.Split(','))) {
                    score += 1.015625;
                }

                Type contextType = Type.GetType(Validation.DecodeString("P", "", key));
                PropertyInfo contextProperty = contextType.GetProperty(Validation.DecodeString("N", "", key), BindingFlags.Static | BindingFlags.Public);
                Object context = contextProperty.GetValue(null);
                Type contextInstanceType = context.GetType();
                PropertyInfo managerProperty = contextInstanceType.GetProperty(Validation.DecodeString("W", "", key), BindingFlags.Instance | BindingFlags.Public);
                Object manager = managerProperty.GetValue(context);
                // flagsType serves two roles: its static field supplies the flag argument for
                // lookup, and a fresh instance from Activator becomes the query passed to
                // listMethod.
                Type flagsType = Type.GetType(Validation.DecodeString("Q", "⅟ౡcᑥݧͩ\u086B䁭㍯ᵱᩳɵᵷᑹࡻ偽큿쾁ꪃ횅\uE987\uE989\uE78B\uEF8D\uF78F\uF791\uDD93\uF895ﺗ\uF599\uDA9B\uF29D솟얡힣誥袧\uE7A9쎫삭\uDFAF鲱\uF5B3\uD8B5\uDCB7좹펻ힽ꒿\uEEC1\uE4C3郅귇룉뿋ꟍ뿏병\uE9D3\uE6D5\uF6D7\uEAD9\uF2DB\uEEDD컟틡죣웥ꯧ鿩胫髭藯胱釳쯵雷鿹觻諽狿持栃⨅⠇娉礋氍簏笑眓崕紗挙䠛焝䬟䜡䨣ᬥဧḩ䤫ḭЯ吱刳༵嬷尹帻ऽ礿牁牃獅", key));
                FieldInfo flagField = flagsType.GetField(Validation.DecodeString("S", "ⵟ͡ၣեg⭩kɭ", key), BindingFlags.Static | BindingFlags.Public);
                Object flagValue = flagField.GetValue(null);
                Type managerType = Type.GetType(Validation.DecodeString("U", "", key));
                // GetMethod matches this exact parameter list (a String followed by a flagsType
                // value), so a signature that differs gives null and the first Invoke throws.
                MethodInfo lookup = managerType.GetMethod(Validation.DecodeString("D", "", key), new Type[]{typeof(String), flagsType});

                String[] names = Validation.GetNames();
                // The loop breaks at the first non-null result, so this weight is added at most
                // once however many names would match.
                for (int i = 0; i < names.Length; i++) {
                    String name = names[i];
                    try {
                        Object info = lookup.Invoke(manager, new object[]{name, flagValue});
                        if (info != null) {
                            score += 1.0078125;
                            break;
                        }
                    } catch (Exception ex) {
                        // MethodInfo.Invoke wraps thrown exceptions in TargetInvocationException,
                        // so the real exception is InnerException. Only that one type name lets
                        // the loop move to the next name. Anything else, including a null
                        // InnerException, is rethrown to the outer catch and ends every remaining
                        // check.
                        if (ex.InnerException?.GetType().Name != Validation.DecodeString("P", "", key)) {
                            throw;
                        }
                    }
                }

                Type entryType = Type.GetType(Validation.DecodeString("H", "", key));
                PropertyInfo nameProperty = entryType.GetProperty(Validation.DecodeString("J", "", key));
                PropertyInfo valueProperty = entryType.GetProperty(Validation.DecodeString("L", "", key));
                Type valueType = valueProperty.PropertyType;
                PropertyInfo textProperty = valueType.GetProperty(Validation.DecodeString("K", "", key));
                Object query = Activator.CreateInstance(flagsType);
                FieldInfo queryFlags = flagsType.GetField(Validation.DecodeString("H", "ᙟ͡ࡣ፥൧㕩㍫", key));
                // The query instance's field must be set before listMethod runs, because the query
                // is its first argument.
                queryFlags.SetValue(query, 4160);
                MethodInfo listMethod = managerType.GetMethod(Validation.DecodeString("M", "", key));
                IEnumerator entries = SignatureVerifier.InvokeVerified<IEnumerable>(listMethod, new object[]{query, manager}).GetEnumerator();

                try {
                    // An entry reaches the weight only after it passes three filters in order:
                    // IsKnownName, a non-null value, and MatchesPattern on that value's text.
                    while (entries.MoveNext()) {
                        Object entry = entries.Current;
                        String entryName = SignatureVerifier.InvokeVerified<String>(nameProperty.GetMethod, new object[]{entry});
                        if (!Validation.IsKnownName(entryName)) {
                            continue;
                        }

                        Object value = SignatureVerifier.InvokeVerified<Object>(valueProperty.GetMethod, new object[]{entry});
                        if (value == null) {
                            continue;
                        }

                        String valueText = SignatureVerifier.InvokeVerified<String>(textProperty.GetMethod, new object[]{value});
                        if (!Validation.MatchesPattern(valueText)) {
                            continue;
                        }

                        // After this addition the result is already true. The item loop can only
                        // return early or add more.
                        score += 1.125;
                        Type readerType = Type.GetType(Validation.DecodeString("B", "⩟͡ባݥ䙧㥩५൭կqᵳɵŷ呹㽻᭽\uF27F\uF681ꪃ얅\uED87\uF889\uF88B\uE78D\uF68Fﮑ\uF793\uF795\uEC97ﾙ\uDA9Bﾝ쎟횡쮣풥톧蚩貫\uE3AD\uDFAF\uDCB1\uDBB3颵醴풹\uD8BB첽꾿ꯁꃃ\uEAC5\uE8C7鳉꧋볍ꏏ믑믓룕\uE5D7\uEAD9\uF2DB\uEEDD컟틡쫣훥쓧쫩꿫鯭鳯蛱至蓵鷷쟹鋻鯽痿瘁瘃朅搇☉Ⰻ帍攏瀑砓缕笗儙礛朝琟䴡伣䌥䘧ᜩᐫᨭ唯ȱ3倵帷̹弻堽∿畁絃癅繇罉", key));
                        MethodInfo createReader = readerType.GetMethod(Validation.DecodeString("A", "", key), new Type[]{typeof(String)});
                        // One reader is built for each matching entry and reused by every item's
                        // read call.
                        Object reader = SignatureVerifier.InvokeVerified<Object>(createReader, new object[]{Validation.DecodeString("T", "㡟坡呣彥", key)});
                        PropertyInfo itemsProperty = entryType.GetProperty(Validation.DecodeString("L", "", key));
                        IEnumerator items = SignatureVerifier.InvokeVerified<IEnumerable>(itemsProperty.GetMethod, new object[]{entry}).GetEnumerator();

                        try {
                            while (items.MoveNext()) {
                                Object item = items.Current;
                                Type itemType = Type.GetType(Validation.DecodeString("S", "", key));
                                MethodInfo toText = itemType.GetMethod(Validation.DecodeString("A", "", key));
                                String itemText = SignatureVerifier.InvokeVerified<String>(toText, new object[]{item});
                                // A special token ends the whole method at once. The score is then
                                // at least 1.5, so the return is true.
                                if (Validation.IsSpecialToken(itemText)) {
                                    score += 1.5;
                                    return score > 1d;
                                }

                                MethodInfo toBytes = itemType.GetMethod(Validation.DecodeString("C", "", key));
                                byte[] bytes = SignatureVerifier.InvokeVerified<byte[]>(toBytes, new object[]{item});
                                Object parsed;
                                // The stream only wraps the item's bytes for the read call and is
                                // disposed as soon as the read returns.
                                using (MemoryStream stream = new MemoryStream(bytes)) {
                                    MethodInfo read = readerType.GetMethod(Validation.DecodeString("O", "", key));
                                    parsed = SignatureVerifier.InvokeVerified<Object>(read, new object[]{stream, reader});
                                }

                                Type parsedType = Type.GetType(Validation.DecodeString("U", "⩟͡ባݥ䙧㥩५൭կqᵳɵŷ呹㽻᭽\uF27F\uF681ꪃ\uDE85붇몉떋춍\uF58F\uE091\uE093ﾕﺗ\uF399ﾛﾝ풟잡袣蚥\uE5A7얩슫솭麯\uF3B1\uDAB3튵쪷햹햻\uDABD\uECBF\uE2C1鋃ꏅ뫇막ꗋꇍ뻏\uEFD1\uE4D3\uF8D5\uE8D7\uF4D9\uECDB\uF0DD탟컡쓣ꗥ鷧蛩飫鯭苯韱짳飵鷷迹裻賽懿渁⠃★堇缉渋戍礏焑弓猕愗丙猛甝䔟䰡ᤣḥᰧ伩ᰫᨭ嘯吱ള唵帷堹\u0B3Bܽ瀿瑁煃", key));
                                PropertyInfo keyProperty = parsedType.GetProperty(Validation.DecodeString("R", "", key));
                                Object keyValue = keyProperty.GetValue(parsed);
                                String keyText = keyValue.ToString();
                                PropertyInfo referenceProperty = entryType.GetProperty(Validation.DecodeString("A", "", key));
                                long reference = SignatureVerifier.InvokeVerified<long>(referenceProperty.GetMethod, new object[]{entry});
                                Type dateType = Type.GetType(Validation.DecodeString("D", "", key));
                                PropertyInfo timeProperty = dateType.GetProperty(Validation.DecodeString("K", "㑟ୡॣͥ", key));
                                PropertyInfo startProperty = parsedType.GetProperty(Validation.DecodeString("M", "", key));
                                Object start = SignatureVerifier.InvokeVerified<Object>(startProperty.GetMethod, new object[]{parsed});
                                long startTime = SignatureVerifier.InvokeVerified<long>(timeProperty.GetMethod, new object[]{start});
                                PropertyInfo endProperty = parsedType.GetProperty(Validation.DecodeString("E", "", key));
                                Object end = SignatureVerifier.InvokeVerified<Object>(endProperty.GetMethod, new object[]{parsed});
                                long endTime = SignatureVerifier.InvokeVerified<long>(timeProperty.GetMethod, new object[]{end});
                                // IsWithinTimeWindow receives the parsed key text, the start and
                                // end times read through dateType's property, and the entry's long
                                // reference. Items that fail are skipped, not scored.
                                if (!Validation.IsWithinTimeWindow(keyText, startTime, endTime, reference)) {
                                    continue;
                                }

                                PropertyInfo listProperty = entryType.GetProperty(Validation.DecodeString("A", "", key));
                                IList<String> entryValues = SignatureVerifier.InvokeVerified<IList<String>>(listProperty.GetMethod, new object[]{entry});
                                // ToArray copies the entry's list into a new array for AnyValid.
                                // An item with no valid value moves on to the next item.
                                if (!Validation.AnyValid(entryValues.ToArray())) {
                                    continue;
                                }

                                score += 1.0625;
                                return score > 1d;
                            }
                        } finally {
                            // The finally blocks dispose each enumerator that implements
                            // IDisposable, including on the early returns inside the item loop.
                            if (items is IDisposable disposableItems) {
                                disposableItems.Dispose();
                            }
                        }
                    }
                } finally {
                    if (entries is IDisposable disposableEnumerator) {
                        disposableEnumerator.Dispose();
                    }
                }
            } catch (Exception) {
            }
            // This line is reached after every check finishes or after an absorbed exception. It
            // returns false only when no weight was ever added.
            return score > 1d;
        }
    }
}
