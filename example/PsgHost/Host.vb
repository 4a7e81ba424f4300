' Stands in for the host application that loads PsgServices: it makes a Server, runs one
' command through it and answers the Server's callbacks, as a COM host answers them, with
' properties that take parameters.
Imports System
Imports PsgServer

Public Class Host

    Public ReadOnly Property main_connection As String
        Get
            Return Environment.GetEnvironmentVariable("PSG_CONNECTION")
        End Get
    End Property

    Public ReadOnly Property smsg(msg As String) As String
        Get
            Console.Error.WriteLine(msg)
            Return msg
        End Get
    End Property

    Public ReadOnly Property accept(cmd As String) As String
        Get
            Console.WriteLine(cmd)
            Return cmd
        End Get
    End Property

    Public ReadOnly Property getuserprop(loginname As String, [property] As String) As String
        Get
            Return Environment.GetEnvironmentVariable([property])
        End Get
    End Property

    ' PsgHost.exe <type> <command>
    Public Shared Sub Main(args As String())
        Dim host As New Host()
        Dim serverInstance As New Server()
        Console.WriteLine(serverInstance.RunCommand(args(1), args(0), Server.CurrentDirectory, host.main_connection, host))
    End Sub

End Class
