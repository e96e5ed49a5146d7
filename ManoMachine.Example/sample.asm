/ Adds the four numbers of a table with a counting loop.
        ORG 100
        LDA ADS         / address of the table
        STA PTR
        LDA NBR         / -4 counts the numbers
        STA CTR
        CLA
LOP,    ADD PTR I       / add the number that PTR points at
        ISZ PTR
        ISZ CTR
        BUN LOP
        STA SUM         / 10 + 20 + 30 + 40 = 100 (hex 64)
        HLT
ADS,    HEX 150
PTR,    HEX 0
NBR,    DEC -4
CTR,    HEX 0
SUM,    HEX 0

        ORG 150
        DEC 10
        DEC 20
        DEC 30
        DEC 40
        END
