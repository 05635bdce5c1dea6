using UnityEngine;

/// <summary>
/// Plain holder for a team's id and key; nothing here checks either value, so null or empty is kept
/// as given.
/// </summary>
[System.Serializable]
public class Team
{
    // 'client'쪽에서 보내온 팀 api인 아이디와 키
    private string teamId;
    private string teamKey;

    //Team 생성자
    public Team()
    {   //teamId와 key값이 제공되지 않으면 빈 문자열
        teamId = string.Empty;
        teamKey = string.Empty;

    }
    //teamId와 key값이 제공되면 받은 값으로 초기화 한다.
    public Team(string teamId, string teamKey)
    {
        this.teamId = teamId;
        this.teamKey = teamKey;
    }

    public string GetTeamId()
    {
        return teamId;
    }

    public string GetTeamKey()
    {
        return teamKey;
    }

    /// <summary>
    /// Returns this same instance, not a copy, so changes through the result change this Team.
    /// </summary>
    public Team GetTeam()
    {
        return this;
    }

    public void SetTeamId(string teamId)
    {
        this.teamId = teamId;
    }

    public void SetTeamKey(string teamKey)
    {
        this.teamKey = teamKey;
    }
}


[System.Serializable]
public class User
{
    //'client'쪽에서 보내온 유저의 아이디, 이름, 클래스 정보
    private string userId;
    private string userName;
    private string clssName;
    // 유저 자신이 속한 하나의 Team 구현
    private Team team;

    // User 생성자
    public User()
    {   //팀은 생성자에서 무조건 생성되고 API등 값은 추후 받아옴
        userId = string.Empty;
        userName = string.Empty;
        clssName = string.Empty;
        team = new Team();
    }
    /// <summary>
    /// This overload leaves team null, so GetTeam() returns null until SetTeam is called.
    /// </summary>
    public User(string userId, string userName, string clssName) 
    {
        this.userId = userId;
        this.userName = userName;
        this.clssName = clssName;
    }
    //전체 정보가 제공되면 모든 변수를 초기화
    public User(string userId, string userName,string clssName,Team  team)
    {
        this.userId = userId;
        this.userName = userName;
        this.clssName = clssName;
        this.team = team;
    }

    public string GetUserId()
    {
        return userId;
    }

    public string GetUserName()
    {
        return userName;
    }
    public string GetClssName()
    {
        return clssName;
    }

    public Team GetTeam()
    {
        return team;
    }

    public void SetUserId(string userId)
    {
        this.userId = userId;
    }

    public void SetUserName(string userName)
    {
        this.userName = userName;
    }
    public void SetClssName(string clssName)
    {
        this.clssName = clssName;
    }

    public void SetTeam(Team team)
    {
        this.team = team;
    }

    
}
