/*
 * Turns sort-key strings from callers into ordering functions for protocol themes, questions and
 * protocols, with one static selector per list. Each method switches on the key, picks a single
 * OrderBy or OrderByDescending over one property, and returns it as a delegate that the caller
 * later applies to an IQueryable. Nothing is sorted or queried here. The selectors share no state,
 * and any key they do not recognise, including null, falls to a default ordering instead of
 * throwing. The same key text can select different properties or directions depending on which
 * selector receives it.
 */
using System;
using System.Linq;
using WE.Services.Interfaces.Business;
using AutoMapper;
using System.Net.Mail;
using WE.Common;
using WE.Services.ICorporateReferenceInteraction;
using WE.Common.Helpers;
using WE.Domain.Core.Entities;
using System.Text.Json;
using WE.Domain.Core.Enums;
using WE.Domain.Core.Entities.Base;

namespace WE.Services
{
        internal sealed partial class TestingService : ITestingService
        {
                #region Protocol themes
                /// <summary>
                /// Returns a delegate instead of an ordered query, so the caller decides which
                /// source it runs against and when. The IOrderedQueryable result type lets the
                /// caller chain ThenBy for tie-breaking.
                /// </summary>
                private static Func<IQueryable<ProtocolTheme>, IOrderedQueryable<ProtocolTheme>> GetThemesOrder(string sortOrder)
                {
                    Func<IQueryable<ProtocolTheme>, IOrderedQueryable<ProtocolTheme>> orderBy;
                    // A null sortOrder matches no case label and lands in default, so a missing
                    // sort parameter gives newest-number-first rather than an exception.
                    switch (sortOrder)
                    {
                        // Ascending keys here carry no suffix and descending ones end in "_desc".
                        // The name sort is an exception to the pairing: "theme_t" sorts up, but
                        // its descending partner is "name_t_desc", not "theme_t_desc".
                        case "theme_t":
                            orderBy = themes => themes.OrderBy(m => m.Name);
                            break;
                        case "comp_t":
                            orderBy = themes => themes.OrderBy(m => m.ComponentType);
                            break;
                        case "mark_t":
                            orderBy = themes => themes.OrderBy(m => m.Mark);
                            break;
                        // Counting related questions inside the expression leaves the count to the
                        // query provider. On a database-backed source, this sorts by a per-theme
                        // aggregate rather than by a stored column.
                        case "count_q":
                            orderBy = themes => themes.OrderBy(m => m.Questions.Count());
                            break;
                        // Only "nom_t" sorts by number ascending. No "nom_t_desc" case exists, so
                        // the descending number order is reached only through the default branch.
                        case "nom_t":
                            orderBy = themes => themes.OrderBy(m => m.Num);
                            break;
                        case "name_t_desc":
                            orderBy = themes => themes.OrderByDescending(m => m.Name);
                            break;
                        case "comp_t_desc":
                            orderBy = themes => themes.OrderByDescending(m => m.ComponentType);
                            break;
                        case "mark_t_desc":
                            orderBy = themes => themes.OrderByDescending(m => m.Mark);
                            break;
                        case "count_q_desc":
                            orderBy = themes => themes.OrderByDescending(m => m.Questions.Count());
                            break;
                        // The default branch also covers empty and mistyped keys. For example,
                        // "Theme_T" differs in case, so it comes here and sorts by Num descending.
                        default:  // номер темы
                            orderBy = themes => themes.OrderByDescending(m => m.Num);
                            break;
                    }
                    return orderBy;
                }
                #endregion Protocol themes
                #region Protocol questions
                /// <summary>
                /// Reuses the theme key names but maps them to question fields: "comp_t" picks
                /// QuestType, and "mark_t" picks Ball.
                /// </summary>
                private static Func<IQueryable<ProtocolQuestion>, IOrderedQueryable<ProtocolQuestion>> GetQuestionsOrder(string sortOrder)
                {
                    Func<IQueryable<ProtocolQuestion>, IOrderedQueryable<ProtocolQuestion>> orderBy;
                    switch (sortOrder)
                    {
                        case "theme_t":
                            orderBy = questions => questions.OrderBy(m => m.Name);
                            break;
                        case "comp_t":
                            orderBy = questions => questions.OrderBy(m => m.QuestType);
                            break;
                        // Unlike the theme selector, "mark_t" sorts descending here, so the
                        // highest Ball comes first for the same key that sorts theme marks upward.
                        case "mark_t":
                            orderBy = questions => questions.OrderByDescending(m => m.Ball);
                            break;
                        // Every other key, including null, sorts questions by Name descending.
                        // "theme_t" and an unknown key therefore give opposite name orders.
                        default:
                            orderBy = questions => questions.OrderByDescending(m => m.Name);
                            break;
                    }
                    return orderBy;
                }
                #endregion Protocol questions
                #region Protocol
                /// <summary>
                /// Every key sorts descending except the two ending in "_up", which are the only
                /// ascending orders for the testing and next-testing dates.
                /// </summary>
                private static Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> GetProtocolsOrder(string sortOrder)
                {
                    Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> orderBy;
                    switch (sortOrder)
                    {
                        case "num":
                            orderBy = protocols => protocols.OrderByDescending(m => m.Num);
                            break;
                        case "name":
                            orderBy = protocols => protocols.OrderByDescending(m => m.Name);
                            break;
                        // "date_p" and the default branch build the same ordering. An empty or
                        // unknown key therefore looks exactly like an explicit request for latest
                        // testing date first.
                        case "date_p":
                            orderBy = protocols => protocols.OrderByDescending(m => m.DateTesting);
                            break;
                        // "_up" switches only these two date fields to ascending. For example,
                        // "date_p_up" puts the earliest DateTesting first, while "date_p" puts it
                        // last.
                        case "date_p_up":
                            orderBy = protocols => protocols.OrderBy(m => m.DateTesting);
                            break;
                        case "date_p_next":
                            orderBy = protocols => protocols.OrderByDescending(m => m.DateNextTesting);
                            break;
                        case "date_p_next_up":
                            orderBy = protocols => protocols.OrderBy(m => m.DateNextTesting);
                            break;
                        // The name-based keys below sort on the name fields stored on Protocol
                        // itself, such as FilialName and PostName, with no join to other entities.
                        case "filial":
                            orderBy = protocols => protocols.OrderByDescending(m => m.FilialName);
                            break;
                        case "post":
                            orderBy = protocols => protocols.OrderByDescending(m => m.PostName);
                            break;
                        case "program":
                            orderBy = protocols => protocols.OrderByDescending(m => m.ProgramName);
                            break;
                        case "department":
                            orderBy = protocols => protocols.OrderByDescending(m => m.DepartmentName);
                            break;
                        case "control_type":
                            orderBy = protocols => protocols.OrderByDescending(m => m.ControlType);
                            break;
                        case "control_method":
                            orderBy = protocols => protocols.OrderByDescending(m => m.ControlMethod);
                            break;
                        case "mark":
                            orderBy = protocols => protocols.OrderByDescending(m => m.Mark);
                            break;
                        case "test_time":
                            orderBy = protocols => protocols.OrderByDescending(m => m.TestTime);
                            break;
                        // "date_change_p" sorts newest change first. GetChangesOrder reads the
                        // same key the same way.
                        case "date_change_p":
                            orderBy = protocols => protocols.OrderByDescending(m => m.DateOfChange);
                            break;
                        default:  // дата тестирования
                            orderBy = protocols => protocols.OrderByDescending(m => m.DateTesting);
                            break;
                    }
                    return orderBy;
                }
                #endregion Protocol
                /// <summary>
                /// Orders a protocol change list by DateOfChange only. The one key flips it to
                /// descending, and every other value, including null, keeps it ascending.
                /// </summary>
                private static Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> GetChangesOrder(string sortOrder)
                {
                    Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> orderBy;
                    // Because default is ascending, callers that pass no key get the oldest change
                    // first, which is the opposite of the default in the other protocol selectors.
                    switch (sortOrder)
                    {
                        case "date_change_p":
                            orderBy = list => list.OrderByDescending(m => m.DateOfChange);
                            break;
                        default:
                            orderBy = list => list.OrderBy(m => m.DateOfChange);
                            break;
                    }
                    return orderBy;
                }
                /// <summary>
                /// Holds the same key-to-ordering mapping as GetProtocolsOrder, key for key and
                /// including the DateTesting-descending default. A change to one selector does not
                /// reach the other.
                /// </summary>
                private static Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> GetListOrder(string sortOrder)
                {
                    Func<IQueryable<Protocol>, IOrderedQueryable<Protocol>> orderBy;
                    // As in the other selectors, the string match is case-sensitive and exact.
                    // "Num" with a capital letter falls through to the default date ordering, not
                    // to the number ordering.
                    switch (sortOrder)
                    {
                        case "num":
                            orderBy = list => list.OrderByDescending(m => m.Num);
                            break;
                        case "name":
                            orderBy = list => list.OrderByDescending(m => m.Name);
                            break;
                        case "date_p":
                            orderBy = list => list.OrderByDescending(m => m.DateTesting);
                            break;
                        // One of only two ascending cases in this selector; it mirrors "date_p" in
                        // reverse.
                        case "date_p_up":
                            orderBy = list => list.OrderBy(m => m.DateTesting);
                            break;
                        case "date_p_next":
                            orderBy = list => list.OrderByDescending(m => m.DateNextTesting);
                            break;
                        case "date_p_next_up":
                            orderBy = list => list.OrderBy(m => m.DateNextTesting);
                            break;
                        case "filial":
                            orderBy = list => list.OrderByDescending(m => m.FilialName);
                            break;
                        case "post":
                            orderBy = list => list.OrderByDescending(m => m.PostName);
                            break;
                        case "program":
                            orderBy = list => list.OrderByDescending(m => m.ProgramName);
                            break;
                        case "department":
                            orderBy = list => list.OrderByDescending(m => m.DepartmentName);
                            break;
                        case "control_type":
                            orderBy = list => list.OrderByDescending(m => m.ControlType);
                            break;
                        case "control_method":
                            orderBy = list => list.OrderByDescending(m => m.ControlMethod);
                            break;
                        case "mark":
                            orderBy = list => list.OrderByDescending(m => m.Mark);
                            break;
                        case "test_time":
                            orderBy = list => list.OrderByDescending(m => m.TestTime);
                            break;
                        // Here too the newest change sorts first, matching GetChangesOrder for
                        // this key.
                        case "date_change_p":
                            orderBy = list => list.OrderByDescending(m => m.DateOfChange);
                            break;
                        // This default also catches null, empty and unknown keys. It yields the
                        // latest testing date first, the same as "date_p".
                        default:  // дата тестирования
                            orderBy = list => list.OrderByDescending(m => m.DateTesting);
                            break;
                    }
                    return orderBy;
                }
        }
}
