/*
 * Serializable field containers for a response: success and message strings, plus team data
 * holding a user list.
 */
using System;
using UnityEngine;

[Serializable]
public class ResponseRoot
{
    public string success;
    public string message;
    public Data data;
}

[Serializable]
public class Data
{
    public string teamName;
    public string clssName;
    public UserList[] userList;
}

[Serializable]
public class UserList
{
    public string name;
    public string resNo;
}
