/*
 * Wraps a base leaderboard id string and builds derived ids by appending suffixes: "|rocket" for
 * the rocket variant, and "|div-N", "|nat-X" or "|reg-X-Y" for division, national and regional
 * boards. The list helpers return the base id first, followed only by those variants whose inputs
 * are present, and a name list is built the same way. Equality, hashing and ToString all use the
 * wrapped string alone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Drasania;
using Net = Drasania.Net;

/**
 * Determines leaderboard IDs in an standardized way
 */
public struct BoardId {
    /// <summary>
    /// The only state of the struct; every member reads this string.
    /// </summary>
    private string boardId;

    public BoardId(string boardId) {
        this.boardId = boardId;
    }

    public string id { get { return boardId; } }
    /// <summary>
    /// Suffixes can stack: the rocket id of "x" is "x|rocket", and its division 3 id is
    /// "x|rocket|div-3".
    /// </summary>
    public BoardId rocketId { get { return new BoardId(boardId + "|rocket"); } }

    public string GetDivisionId(int division) {
        // For example, division 2 of "race" gives "race|div-2".
        return string.Format("{0}|div-{1}", boardId, division);
    }

    public string GetNationalId(Net.Nation nation) {
        return string.Format("{0}|nat-{1}", boardId, nation.id);
    }

    public string GetRegionalId(Net.Nation nation, Net.Region region) {
        // Without a region the national id is returned, so callers can pass a null region.
        return region == null ?
            GetNationalId(nation) :
            string.Format("{0}|reg-{1}-{2}", boardId, nation.id, region.id);
    }

    // Returns whether this is a division, national or regional board id
    public bool IsDivision() {
        // Plain substring checks, so a rocket id built on top of a division id also reports
        // IsDivision.
        return boardId.Contains("|div-");
    }
    public bool IsNation() {
        return boardId.Contains("|nat-");
    }
    public bool IsRegion() {
        return boardId.Contains("|reg-");
    }

    // -- Helper methods to properly get a complete board id list based on the current player info and country
    public List<string> GetBoardIdList(Profile profile, Net.JamDivision jamDivision) {
        // Dereferences both arguments, so neither may be null.
        return GetBoardIdList(profile.nation, profile.region, jamDivision.division);
    }

    // -- Helper methods to properly get a complete board id list based on the current player info and country
    public List<string> GetBoardIdList(Net.Nation nation = null,
                                       Net.Region region = null,
                                       int? division = null) {
        // Order is base, national, regional, division; a region is added only together with a
        // nation that has a non-null id. For base "b", nation id "fr", no region and division 1
        // the result is ["b", "b|nat-fr", "b|div-1"].
        List<string> boards = new List<string>(4);
        boards.Add(id);
        if (nation != null  &&  nation.id != null) {
            boards.Add(GetNationalId(nation));
            if (region != null  &&  region.id != null) {
                boards.Add(GetRegionalId(nation, region));
            }
        }

        // adds division if any
        if (division != null) {
            boards.Add(GetDivisionId(division.Value));
        }

        return boards;
    }

    public List<string> GetBoardNameList(string baseName,
                                         Net.Nation nation = null, 
                                         Net.Region region = null,
                                         string divisionName = null) {
        // Given the same nation and region, and a division name whenever a division is given, the
        // entries line up index for index with GetBoardIdList.
        List<string> names = new List<string>(4);
        names.Add(baseName);
        if (nation != null  &&  nation.id != null) {
            names.Add(baseName + " " + nation.name);
            if (region != null  &&  region.id != null) {
                names.Add(baseName + " " + region.name);
            }
        }
        if (divisionName != null) {
            names.Add(baseName + " " + divisionName);
        }
        return names;
    }

    public override bool Equals(object o) {
        // Compares strings by value, consistent with == and GetHashCode.
        return o is BoardId  &&  boardId == ((BoardId) o).boardId;
    }

    public override int GetHashCode() {
        return boardId.GetHashCode();
    }

    public override string ToString() {
        return boardId;
    }

    public static bool operator==(BoardId a, BoardId b) {
        return a.boardId == b.boardId;
    }

    public static bool operator!=(BoardId a, BoardId b) {
        return a.boardId != b.boardId;
    }
}
